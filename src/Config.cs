/*
 * Holds app-wide settings as nested types: a URL scheme constant, WebView values that are mutable
 * statics starting empty, API constants, and one struct of build identity values for each of the
 * DEBUG, PRE_RELEASE and RELEASE stages.
 */
using UnityEngine;
using System.Collections.Generic;

public struct Config
{
	public const string URL_SCHEME = "girlfoot";

	public class WebView
	{
		/// <summary>
		/// All WebView fields are static, so every reader shares one copy and a write anywhere is
		/// seen everywhere.
		/// </summary>
		public static string token = string.Empty;
		public static string startPage = string.Empty;
		public static string inquiryUrl = string.Empty;
		public static string migrationUrl = string.Empty;
		public static string lawUrl = string.Empty;
		public static string aboutSoundUrl = string.Empty;
		public static bool isMigration = false;
		/// <summary>
		/// Footer entries keyed by an int; the dictionary is created once with the class and stays
		/// empty until filled.
		/// </summary>
		public static Dictionary<int,FOOTER> footer = new Dictionary<int, FOOTER>();

		public class FOOTER
		{
			public string name;
			public string url;

			/// <summary>
			/// Starts both strings empty, so a new entry never has a null name or url.
			/// </summary>
			public FOOTER ()
			{
				this.name = string.Empty;
				this.url = string.Empty;
			}
		}
	}

	/// <summary>
	/// These are const values, compiled into each caller, so changing one needs every assembly that
	/// reads it rebuilt.
	/// </summary>
	public struct API
	{
		public const string MODE = "RELEASE";
		public const string DOMAIN = "native.gameserver.example/";
		public const string BLOWFISH = "YOUR_BLOWFISH_KEY";
		public const int TYPE = 1;
	}
	
	public struct DEBUG
	{
		public const string COMPANY_NAME = "Bradefen";
		public const string PRODUCT_NAME = "ガルフトdev";
		public const string BUNDLE_ID = "com.bradefen.girlfoot.dev";
		public const string VERSION = "0.0.4";
		/// <summary>
		/// Defined from VERSION so the two cannot differ; PRE_RELEASE and RELEASE do the same with
		/// VERSION_I.
		/// </summary>
		public const string BUILD_VERSION_I = VERSION;
		public const string BUILD_PROVISION = "com_bradefen_girlfoot_adhoc.mobileprovision";
		public const int BUILD_VERSION_A = 6;
		public const string KEYSTORENAME = "bradefen_girlfoot.keystore";
		public const string KEYSTOREPASS = "YOUR_KEYSTORE_PASSWORD";
		public const string KEYALIASNAME = "bradefen_girlfoot";
		public const string KEYALIASPASS = "YOUR_KEYALIAS_PASSWORD";
	}
	
	public struct PRE_RELEASE
	{
		public const string COMPANY_NAME = "Calrato";
		public const string PRODUCT_NAME_I = "ガルフトa";
		public const string BUNDLE_ID_I = "jp.co.calrato.girlsfootball";
		public const string VERSION_I = "1.0.2";
		public const string BUILD_VERSION_I = VERSION_I;
		public const string BUILD_PROVISION = "girlsfootball_adhoc.mobileprovision";
		public const string PRODUCT_NAME_A = "ガルフトadhoc";
		public const string BUNDLE_ID_A = "jp.co.calrato.girlsfootball";
		public const string VERSION_A = "1.0.1";
		/// <summary>
		/// The _A build numbers are plain ints, unlike the string versions, and differ per stage:
		/// 6, 101 and 102.
		/// </summary>
		public const int BUILD_VERSION_A = 101;
		public const string KEYSTORENAME = "girlsfootball.keystore";
		public const string KEYSTOREPASS = "YOUR_KEYSTORE_PASSWORD";
		public const string KEYALIASNAME = "girlsfootball";
		public const string KEYALIASPASS = "YOUR_KEYALIAS_PASSWORD";
	}
	
	public struct RELEASE
	{
		public const string COMPANY_NAME = "Calrato";
		public const string PRODUCT_NAME_I = "ガルフト";
		public const string BUNDLE_ID_I = "jp.co.calrato.girlsfootball";
		public const string VERSION_I = "1.0.2";
		public const string BUILD_VERSION_I = VERSION_I;
		public const string BUILD_PROVISION = "girlsfootball.mobileprovision";
		public const string PRODUCT_NAME_A = "ガルフト";
		public const string BUNDLE_ID_A = "jp.co.calrato.girlsfootball";
		public const string VERSION_A = "1.0.2";
		public const int BUILD_VERSION_A = 102;
		public const string KEYSTORENAME = "girlsfootball.keystore";
		public const string KEYSTOREPASS = "YOUR_KEYSTORE_PASSWORD";
		public const string KEYALIASNAME = "girlsfootball";
		public const string KEYALIASPASS = "YOUR_KEYALIAS_PASSWORD";
	}
}
