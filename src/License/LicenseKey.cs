/*
 * Decides whether one driver assembly may run and keeps a marker entry file for it under
 * /user/licenses/licensed. The constructor reads the driver name, version and MAC, and starts a
 * folder watcher, a debugging flag and a grace timer. It then runs checkLicense, which runs again
 * after setID, Changed and file events. A key valid for this driver or site, or a matching site
 * entry, licenses the driver. Otherwise the driver stays licensed only until the grace timer
 * elapses. All checks run under locker, and onLicensed fires only on an actual change.
 */
using SOLNOTEC.Support;
using System;
using System.Reflection;

namespace SOLNOTEC.License
{
	public class LicenseKey : IDisposable
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action onLicensed;
		public Action onDebugging;
		public Action<string> onCommand;
		public Action onDispose;

		/// <summary>
		/// Starts true, so the driver runs before the first check.
		/// </summary>
		private bool isLicensedState = true;
		private bool debuggingState;
		private bool testingState;
		private bool noLicenseState;
		private readonly string drvName;
		private readonly object locker = new object();
		private string keyClient = string.Empty;
		private string idClient = string.Empty;
		private string version = string.Empty;
		private string mac = string.Empty;
		private string currentFile = string.Empty;
		private SOLNOTECFileWatcher licenseWatcher;
		private SOLNOTECFileFlag debuggingFlag;
		private SOLNOTECTimer graceTimer;
		/// <summary>
		/// gracePassed, isIgnored and isCmdClient only ever become true. Once any valid key or site
		/// entry is seen, isCmdClient keeps the driver licensed.
		/// </summary>
		private bool gracePassed;
		private bool isIgnored;
		private bool isCmdClient;
		private bool isDebuggingState;
		private bool isDisposed;

		/// <summary>
		/// A graceSeconds of zero or less marks the grace period as passed, so the first check
		/// revokes an unkeyed driver.
		/// </summary>
		public LicenseKey( Assembly sender, int graceSeconds = 7200 )
		{
			try
			{
				drvName = sender.GetName().Name;

				version = SOLNOTECLicenseFiles.driverVersion( sender );
				mac = SOLNOTECLicenseKey.MAC();
				SOLNOTECLicenseFiles.ensureDirs();

				debuggingFlag = new SOLNOTECFileFlag( "/user/licenses", drvName + ".debugging" );
				debuggingFlag.onConsole = onString;
				debuggingFlag.onException = onFlagException;
				debuggingFlag.onChanged = onTestingChanged;
				debuggingFlag.Start();

				licenseWatcher = new SOLNOTECFileWatcher( "/user/licenses", "*~*", true );
				licenseWatcher.onConsole = onWatcherConsole;
				licenseWatcher.onException = onWatcherException;
				licenseWatcher.onEvent = onFileEvent;
				licenseWatcher.onLost = checkLicense;
				licenseWatcher.Start();

				gracePassed = graceSeconds <= 0;
				graceTimer = new SOLNOTECTimer( new SOLNOTECTimer.onElapsed( onGraceElapsed ), graceSeconds, false, false );

				checkLicense();
			}
			catch ( Exception ex ) { onException?.Invoke( "LicenseKey 1", ex ); }
		}

		public bool isLicensed { get { return isLicensedState; } set { isLicensedState = value; } }

		public bool isDebugging { get { return debuggingState; } set { debuggingState = value; } }

		public bool isTesting { get { return testingState; } set { testingState = value; } }

		public bool noLicense { get { return noLicenseState; } set { noLicenseState = value; } }

		/// <summary>
		/// The disposed flag is set once under the lock, which makes later calls return early. It
		/// also stops checkLicense and licensedChange from writing entries.
		/// </summary>
		public void Dispose()
		{
			onConsole?.Invoke( "LicenseKey Dispose " + drvName );
			lock ( locker )
			{
				if ( isDisposed ) return;
				isDisposed = true;
			}

			try
			{
				onDispose?.Invoke();

				licenseWatcher?.Dispose();
				debuggingFlag?.Dispose();
				graceTimer?.Dispose();
				if ( !string.IsNullOrEmpty( currentFile ) )
					SOLNOTECLicenseFiles.delete( "/user/licenses/licensed", currentFile );
			}
			catch ( Exception ex ) { onException?.Invoke( "LicenseKey Dispose", ex ); }
		}

		/// <summary>
		/// The ID is cleaned by fileId before comparing, so IDs that differ only in dropped
		/// characters skip the recheck.
		/// </summary>
		public void setID( string id )
		{
			onConsole?.Invoke( "LicenseKey setID " + id + " " + drvName );
			lock ( locker )
			{
				string value = SOLNOTECLicenseFiles.fileId( id );
				if ( value == idClient )
					return;
				idClient = value;
			}

			checkLicense();
		}

		public void Changed( string key )
		{
			onConsole?.Invoke( "LicenseKey Changed " + drvName );
			lock ( locker )
			{
				keyClient = key ?? string.Empty;
			}

			checkLicense();
		}

		/// <summary>
		/// Deletes the entry file, stops the grace timer and sets isLicensed. Later checks then
		/// only update the debugging state.
		/// </summary>
		public void ignoreLicense()
		{
			onConsole?.Invoke( "LicenseKey ignoreLicense " + drvName );
			lock ( locker )
			{
				isIgnored = true;
				noLicense = true;
				graceTimer?.Dispose();
				licensedChange( false, string.Empty );
				licensedChange( true );
			}
		}

		/// <summary>
		/// Builds the entry name from the driver, key, client ID and version, or uses an empty name
		/// when closing or disposed. If the name is unchanged and its file still exists, nothing is
		/// written. A changed name deletes the old file first.
		/// </summary>
		private void licensedChange( bool open, string key )
		{
			onConsole?.Invoke( $"LicenseKey licensedChange {drvName} {open}" );

			string next = !open || isDisposed ? string.Empty : SOLNOTECLicenseFiles.entryName( drvName, key, idClient, version );

			if ( next == currentFile )
				if ( next == string.Empty || SOLNOTECFile.Exists( "/user/licenses/licensed", next ) )
					return;

			if ( !string.IsNullOrEmpty( currentFile ) && currentFile != next )
				SOLNOTECLicenseFiles.delete( "/user/licenses/licensed", currentFile );

			currentFile = next;

			if ( next == string.Empty ) return;

			SOLNOTECLicenseFiles.ensureDirs();
			SOLNOTECLicenseFiles.writeFlag( "/user/licenses/licensed", next );
		}

		/// <summary>
		/// A plain file in licensed whose new and old names are both non-entries is ignored.
		/// Directories and events in other folders always trigger a recheck.
		/// </summary>
		private void onFileEvent( SOLNOTECFileEvent ev )
		{
			onConsole?.Invoke( $"LicenseKey onFileEvent {ev}" );

			if ( !ev.isDirectory && ev.folder == "/user/licenses/licensed/" && !fileName( ev.name ) && !fileName( ev.oldName ) )
				return;

			checkLicense();
		}

		private bool fileName( string name )
		{
			onConsole?.Invoke( "LicenseKey fileName " + name );

			return !string.IsNullOrEmpty( name ) && SOLNOTECLicenseFiles.parse( name ).isEntry;
		}

		/// <summary>
		/// Revokes only drivers that never got a key.
		/// </summary>
		private void onGraceElapsed()
		{
			onConsole?.Invoke( "LicenseKey onGraceElapsed " + drvName );

			lock ( locker )
			{
				gracePassed = true;
				if ( isIgnored || isCmdClient || isDisposed )
					return;

				licensedChange( false );
			}
		}

		/// <summary>
		/// Example: with no key and no site entry before the grace period ends, the last call is
		/// licensedChange(false || true), so the driver stays licensed. After the grace period, the
		/// same check revokes it.
		/// </summary>
		private void checkLicense()
		{
			onConsole?.Invoke( "LicenseKey checkLicense " + drvName );

			lock ( locker )
			{
				if ( isDisposed )
					return;

				try
				{
					bool debugging = SOLNOTECLicenseFiles.flagExists( "/user/licenses/debugging", drvName );

					if ( debugging != isDebuggingState )
					{
						isDebuggingState = debugging;
						isDebugging = debugging;
						onDebugging?.Invoke();
					}

					if ( isIgnored ) return;

					// Needs both the global development file and a flag for this driver or ALL. It
					// records an entry with an empty key and sets isLicensed to false.
					if ( SOLNOTECLicenseFiles.isDevelopment() && SOLNOTECLicenseFiles.flagExists( "/user/licenses/development", drvName ) )
					{
						licensedChange( true, string.Empty );
						licensedChange( false );
						return;
					}

					// A valid client key wins; otherwise a site entry already in the folder
					// supplies the site key.
					string client = hasClient() ? keyClient : hasCommand();

					licensedChange( true, string.IsNullOrEmpty( client ) ? keyClient : client );

					if ( !string.IsNullOrEmpty( client ) )
						commandClient();
					else
						licensedChange( isCmdClient || !gracePassed );
				}
				catch ( Exception ex ) { onException?.Invoke( "LicenseKey checkLicense", ex ); }
			}
		}

		private bool hasClient()
		{
			onConsole?.Invoke( "LicenseKey hasClient " + drvName );

			if ( string.IsNullOrEmpty( keyClient ) )
				return false;

			if ( string.Equals( SOLNOTECLicenseKey.getKey( drvName, mac ), keyClient, StringComparison.OrdinalIgnoreCase ) )
				return true;

			return string.Equals( SOLNOTECLicenseKey.getKey( "SITE", mac ), keyClient, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// Skips non-entries, entries whose sku is not SITE, and site keys computed for another
		/// MAC.
		/// </summary>
		private string hasCommand()
		{
			onConsole?.Invoke( "LicenseKey hasCommand " + drvName );

			string siteKey = SOLNOTECLicenseKey.getKey( "SITE", mac );

			foreach ( SkuKey item in SOLNOTECLicenseFiles.list( "/user/licenses/licensed" ) )
			{
				if ( !item.isEntry || !string.Equals( item.sku, "SITE", StringComparison.Ordinal ) )
					continue;

				if ( string.Equals( item.key, siteKey, StringComparison.OrdinalIgnoreCase ) )
					return siteKey;
			}

			return string.Empty;
		}

		private void commandClient()
		{
			onConsole?.Invoke( "LicenseKey commandClient " + drvName );

			isCmdClient = true;
			graceTimer?.Dispose();
			licensedChange( true );
		}

		private void licensedChange( bool open )
		{
			onConsole?.Invoke( $"LicenseKey licensedChange {drvName} {open}" );

			if ( isLicensed == open ) return;

			isLicensed = open;
			onLicensed?.Invoke();
		}

		private void onString( string x )
		{
			onConsole?.Invoke( x );
		}

		private void onFlagException( string x, Exception ex )
		{
			onException?.Invoke( x, ex );
		}

		/// <summary>
		/// Sets isTesting from the flag file, separately from isDebugging, which checkLicense sets
		/// from the debugging folder.
		/// </summary>
		private void onTestingChanged( bool x )
		{
			isTesting = x;
		}

		private void onWatcherConsole( string x )
		{
			onConsole?.Invoke( x );
		}

		private void onWatcherException( string x, Exception ex )
		{
			onException?.Invoke( x, ex );
		}
	}
}
