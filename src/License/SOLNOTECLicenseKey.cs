/*
 * Derives license keys from a name and this controller's MAC. getKey hashes the uppercased "NAME:
 * MAC" text, encoded as UTF-16, with MD5. trim then formats the hex digest as dash-separated
 * groups.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SOLNOTEC.License
{
	public static class SOLNOTECLicenseKey
	{
		public static Action<string> onConsole;
		public static Action<string, Exception> onException;

		public static string MAC()
		{
			onConsole?.Invoke( "SOLNOTECLicenseKey MAC" );
			try
			{
				// Reads the MAC of adapter 0; on failure it returns empty, so key derivation still
				// runs.
				return Crestron.SimplSharp.CrestronEthernetHelper.GetEthernetParameter(
					Crestron.SimplSharp.CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0 ).ToUpper();
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseKey MAC", ex ); return string.Empty; }
		}

		public static string getKey( string dll, string mac )
		{
			onConsole?.Invoke( "SOLNOTECLicenseKey getKey " + dll );
			try
			{
				return trim( hash( dll, mac ) );
			}
			catch ( Exception ex ) { onException?.Invoke( "SOLNOTECLicenseKey getKey", ex ); }

			return string.Empty;
		}

		private static string hash( string dll, string mac )
		{
			onConsole?.Invoke( "SOLNOTECLicenseKey hash " + dll );

			string data = dll.ToUpper() + ": " + mac.ToUpper();

			Encoder enc = Encoding.Unicode.GetEncoder();
			// Encoding.Unicode writes two bytes per char, so this buffer fits the text exactly.
			byte[] buffer = new byte[data.Length * 2];
			enc.GetBytes( data.ToCharArray(), 0, data.Length, buffer, 0, true );

			using ( MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider() )
			{
				byte[] bytes = md5.ComputeHash( buffer );
				StringBuilder sb = new StringBuilder();
				foreach ( byte b in bytes )
					sb.Append( b.ToString( "x2" ) );

				return sb.ToString();
			}
		}

		private static string trim( string key )
		{
			onConsole?.Invoke( "SOLNOTECLicenseKey trim" );
			StringBuilder sb = new StringBuilder();

			// Copies four hex characters at a time from the first 28 of the 32. At i = 24 the
			// inner loop ends with l = 28 and the break skips a trailing dash, giving seven
			// groups, six dashes and 34 characters.
			for ( int i = 0; i < 28; i += 4 )
			{
				int l = 0;
				for ( l = i; l < 4 + i; l++ )
					sb.Append( key[l] );
				if ( l == 28 ) break;
				sb.Append( '-' );
			}

			return sb.ToString();
		}
	}
}
