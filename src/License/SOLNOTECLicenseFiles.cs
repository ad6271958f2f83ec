/*
 * Static helpers that name, parse, create and delete the licensing marker files under
 * /user/licenses. An entry name joins key, sku, an optional client ID and an optional version with
 * '~', and parse splits it back into a SkuKey. Each file operation catches its own exceptions and
 * reports them to onException. On failure it returns empty, false or a partial list instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
	public static class SOLNOTECLicenseFiles
	{
		public static Action<string> onConsole;
		public static Action<string, Exception> onException;

		public static void ensureDirs()
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles ensureDirs" );
			try
			{
				SOLNOTECFile.EnsureDirectory( "/user/licenses/licensed" );
				SOLNOTECFile.EnsureDirectory( "/user/licenses/development" );
				SOLNOTECFile.EnsureDirectory( "/user/licenses/debugging" );
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseFiles ensureDirs", ex ); }
		}

		/// <summary>
		/// Continues past individual failures, because delete catches them.
		/// </summary>
		public static void clearFolder( string folder )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles clearFolder " + folder );
			try
			{
				foreach ( string file in SOLNOTECFile.List( folder, "*~*" ) )
					delete( folder, file );
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseFiles clearFolder", ex ); }
		}

		/// <summary>
		/// Example: entryName("Drv", "ab-12", "Room 1", "1.2.3") gives "AB-12~Drv~Room1~1.2.3".
		/// With a version but no ID the ID slot stays empty, as in "AB-12~Drv~~1.2.3", so parse
		/// still reads the version as the fourth part.
		/// </summary>
		public static string entryName( string sku, string key, string id = "", string version = "" )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles entryName " + sku + " " + id + " " + version );

			string baseName = string.Format( "{0}{1}{2}", fileKey( key ), '~', sku );

			string fileId = SOLNOTECLicenseFiles.fileId( id );
			string fileVer = fileVersion( version );

			if ( fileVer != string.Empty )
				return string.Format( "{0}{1}{2}{1}{3}", baseName, '~', fileId, fileVer );

			if ( fileId != string.Empty )
				return string.Format( "{0}{1}{2}", baseName, '~', fileId );

			return baseName;
		}

		/// <summary>
		/// Keeps digits and dots only, at most 16 characters; "v1.2.3-beta" becomes "1.2.3".
		/// </summary>
		public static string fileVersion( string version )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles fileVersion" );
			string result = string.Empty;
			string text = ( version ?? string.Empty ).Trim();

			for ( int i = 0; i < text.Length; i++ )
			{
				char ch = text[i];
				if ( result.Length == 16 )
					break;

				if ( ch == '.' || ( ch >= '0' && ch <= '9' ) )
					result += ch.ToString();
			}

			return result;
		}

		/// <summary>
		/// Keeps ASCII letters and digits only, at most 32, so the result never contains '~'; "Room
		/// #12" becomes "Room12".
		/// </summary>
		public static string fileId( string id )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles fileId" );
			string result = string.Empty;
			string text = ( id ?? string.Empty ).Trim();

			for ( int i = 0; i < text.Length; i++ )
			{
				char ch = text[i];
				if ( result.Length == 32 )
					break;

				if ( ( ch >= '0' && ch <= '9' ) || ( ch >= 'A' && ch <= 'Z' ) || ( ch >= 'a' && ch <= 'z' ) )
					result += ch.ToString();
			}

			return result;
		}

		/// <summary>
		/// After uppercasing, accepts only hex digits and dashes, up to 64 characters. Anything
		/// else becomes INVALID, so the entry name stays well formed, and a null or blank key gives
		/// an empty key.
		/// </summary>
		public static string fileKey( string key )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles fileKey" );
			string result = ( key ?? string.Empty ).Trim().ToUpper();
			if ( result.Length > 64 )
				return "INVALID";

			foreach ( char ch in result )
			{
				if ( ch == '-' || ( ch >= '0' && ch <= '9' ) || ( ch >= 'A' && ch <= 'F' ) )
					continue;

				return "INVALID";
			}

			return result;
		}

		public static string siteName( string key )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles siteName" );
			return entryName( "SITE", key, string.Empty, string.Empty );
		}

		public static void writeFlag( string folder, string name )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles writeFlag " + folder + " " + name );

			writeFlagFile( folder, name );
		}

		/// <summary>
		/// An existing file is left alone; a new one is written empty and atomically.
		/// </summary>
		private static void writeFlagFile( string folder, string name )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles writeFlagFile " + folder + " " + name );

			try
			{
				if ( SOLNOTECFile.Exists( folder, name ) )
					return;

				SOLNOTECFile.WriteAtomic( folder, name, string.Empty );
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseFiles writeFlag", ex ); }
		}

		public static void delete( string folder, string name )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles delete " + folder + " " + name );
			try
			{
				SOLNOTECFile.Delete( folder, name );
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseFiles delete", ex ); }
		}

		/// <summary>
		/// Two to four parts make an entry. Names such as "ALL" or "a~b~c~d~e" get isEntry false,
		/// with the whole name as sku.
		/// </summary>
		public static SkuKey parse( string name )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles parse " + name );

			string[] parts = ( name ?? string.Empty ).Split( new[] { '~' } );
			bool isEntry = parts.Length >= 2 && parts.Length <= 4;

			SkuKey result = new SkuKey();
			result.sku = isEntry ? parts[1] : ( name ?? string.Empty );
			result.key = isEntry ? parts[0] : string.Empty;
			result.id = isEntry && parts.Length >= 3 ? parts[2] : string.Empty;
			result.version = isEntry && parts.Length == 4 ? parts[3] : string.Empty;
			result.isEntry = isEntry;

			return result;
		}

		public static List<SkuKey> list( string folder )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles list " + folder );

			List<SkuKey> result = new List<SkuKey>();
			try
			{
				foreach ( string file in SOLNOTECFile.List( folder, "*~*" ) )
					result.Add( parse( file ) );
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseFiles list", ex ); }

			return result;
		}

		/// <summary>
		/// Returns the first "- Version 1.2.3" line found in the embedded README named after the
		/// assembly. If there is no such resource or line, the result is empty and entryName omits
		/// the version.
		/// </summary>
		public static string driverVersion( Assembly assembly )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles driverVersion" );

			try
			{
				string suffix = assembly.GetName().Name + ".README.md";

				foreach ( string resource in assembly.GetManifestResourceNames() )
				{
					if ( !resource.EndsWith( suffix, StringComparison.OrdinalIgnoreCase ) )
						continue;

					using ( Stream stream = assembly.GetManifestResourceStream( resource ) )
					using ( StreamReader reader = new StreamReader( stream ) )
					{
						Match match = Regex.Match( reader.ReadToEnd(), @"(?m)^-\s+Version\s+([0-9]+(?:\.[0-9]+)*)\s*$" );
						if ( match.Success )
							return match.Groups[1].Value;
					}
				}
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseFiles driverVersion", ex ); }

			return string.Empty;
		}

		public static bool isDevelopment()
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles isDevelopment" );

			try
			{
				return SOLNOTECFile.Exists( "/user/licenses", "development" );
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseFiles isDevelopment", ex ); }

			return false;
		}

		/// <summary>
		/// A file named ALL turns the flag on for every driver.
		/// </summary>
		public static bool flagExists( string folder, string sku )
		{
			onConsole?.Invoke( "SOLNOTECLicenseFiles flagExists " + folder + " " + sku );

			try
			{
				if ( SOLNOTECFile.Exists( folder, sku ) )
					return true;

				if ( SOLNOTECFile.Exists( folder, "ALL" ) )
					return true;
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseFiles flagExists", ex ); }

			return false;
		}
	}
}
