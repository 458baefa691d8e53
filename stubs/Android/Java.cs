// Stand-in for the Android device: the Java classes that the scripts reach through AndroidJavaClass and
// AndroidJavaObject, as small C# classes under their Java names. The static fields are the device's values; the
// host may set them. Callbacks to scripts go through UnityPlayer.UnitySendMessage.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		public static android.app.Activity currentActivity = new android.app.Activity();

		public static void UnitySendMessage(string objectName, string methodName, string message)
		{
			GameObject target = GameObject.Find(objectName);
			// The message is delivered at once on the caller's thread, whereas on a device it is
			// queued for Unity's main thread.
			if (target != null) target.SendMessage(methodName, message);
		}
	}
}

namespace android.app
{
	/// <summary>The activity, which is also the application context.</summary>
	public class Activity
	{
		public static string packageName = Config.RELEASE.BUNDLE_ID_A;
		/// <summary>The app's private storage; it outlives the program, as on a phone.</summary>
		public static string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), packageName);
		public static android.content.Intent intent = new android.content.Intent();

		public Activity getApplicationContext() { return this; }
		/// <summary>
		/// The runnable runs at once on the calling thread; Android posts it to the UI thread when
		/// it is called from another thread.
		/// </summary>
		public void runOnUiThread(AndroidJavaRunnable runnable) { runnable(); }
		public android.content.Intent getIntent() { return intent; }
		public string getPackageName() { return packageName; }
		public android.content.pm.PackageManager getPackageManager() { return new android.content.pm.PackageManager(); }
		public android.content.res.Resources getResources() { return new android.content.res.Resources(); }
		public java.io.File getFilesDir() { return new java.io.File(Path.Combine(dataDir, "files")); }
		public java.io.File getCacheDir() { return new java.io.File(Path.Combine(dataDir, "cache")); }
	}
}

namespace android.content
{
	public class Intent
	{
		public readonly Dictionary<string, string> extras = new Dictionary<string, string>();
		public bool hasExtra(string name) { return extras.ContainsKey(name); }
		/// <summary>
		/// A missing extra throws here, unlike Android's getStringExtra, which returns null.
		/// </summary>
		public string getStringExtra(string name) { return extras[name]; }
	}
}

namespace android.content.pm
{
	public class PackageManager
	{
		public static int GET_META_DATA = 128;
		public static string versionName = Config.RELEASE.VERSION_A;
		public static int versionCode = Config.RELEASE.BUILD_VERSION_A;

		public PackageInfo getPackageInfo(string packageName, int flags)
		{
			// Throws a plain Exception where Android throws PackageManager.NameNotFoundException.
			if (packageName != android.app.Activity.packageName) throw new Exception("NameNotFoundException: " + packageName);
			return new PackageInfo { versionName = versionName, versionCode = versionCode };
		}
	}

	public class PackageInfo
	{
		public string versionName;
		public int versionCode;
	}
}

namespace android.content.res
{
	public class Resources
	{
		public static int smallestScreenWidthDp = 411;
		public static float density = 2.625f;
		public Configuration getConfiguration() { return new Configuration { smallestScreenWidthDp = smallestScreenWidthDp }; }
		public android.util.DisplayMetrics getDisplayMetrics() { return new android.util.DisplayMetrics { density = density }; }
	}

	public class Configuration
	{
		public int smallestScreenWidthDp;
	}
}

namespace android.util
{
	public class DisplayMetrics
	{
		public float density;
	}
}

namespace android.os
{
	public static class Build
	{
		public static string MANUFACTURER = "Google";
		public static string MODEL = "Pixel 2";

		public static class VERSION
		{
			public static string RELEASE = "8.1.0";
			public static int SDK_INT = 27;
		}
	}
}

namespace android.text.format
{
	public class Time
	{
		public static string timezone = "Asia/Tokyo";
		public static string getCurrentTimezone() { return timezone; }
	}
}

namespace android.widget
{
	public class Toast
	{
		public static int LENGTH_SHORT = 0;
		readonly string text;
		Toast(string text) { this.text = text; }
		/// <summary>
		/// The context and duration are ignored, and show only prints the text.
		/// </summary>
		public static Toast makeText(object context, string text, int duration) { return new Toast(text); }
		public void show() { Engine.Print("toast: " + text); }
	}
}

namespace java.io
{
	public class File
	{
		readonly string path;
		public File(string path) { this.path = path; }
		/// <summary>
		/// Creates the directory as a side effect, which java.io.File.getCanonicalPath never does.
		/// </summary>
		public string getCanonicalPath() { Directory.CreateDirectory(path); return Path.GetFullPath(path); }
	}
}

namespace java.util
{
	public class Locale
	{
		public static string current = "ja_JP";
		public static Locale getDefault() { return new Locale(); }
		public string toString() { return current; }
	}
}

namespace com.jinkyosha.nativedialog
{
	/// <summary>The system dialog: printed; the player's answer comes back as CallFromNative("N").</summary>
	public class NativeDialog
	{
		static NativeDialog shown;
		string objectName;

		public void Init(string objectName) { this.objectName = objectName; }

		public void Popup(string param)
		{
			string[] parts = param.Split('\b');
			string buttons = string.Empty;
			for (int i = 2; i < parts.Length; i++) buttons += " [" + (i - 2) + ":" + parts[i] + "]";
			Engine.Print("dialog: " + parts[0] + " / " + parts[1].Replace("\n", " ") + buttons);
			shown = this;
		}

		/// <summary>Host: the player presses button no of the dialog on screen.</summary>
		public static void Press(int no)
		{
			NativeDialog dialog = shown;
			shown = null;
			if (dialog != null) com.unity3d.player.UnityPlayer.UnitySendMessage(dialog.objectName, "CallFromNative", no.ToString());
		}
	}
}

namespace jp.bradefen.GCM
{
	public static class GCMMain
	{
		/// <summary>"true" when Play services are up to date; any other answer stands for the prompt to update them.</summary>
		public static string playServices = "true";

		public static string checkPlayServices(object activity, string objectName, string methodName)
		{
			if (playServices != "true" && playServices != "false")
			{
				Engine.Print("dialog: Google Play services need an update (" + playServices + ") - cancelled");
				com.unity3d.player.UnityPlayer.UnitySendMessage(objectName, methodName, playServices);
			}
			return playServices;
		}

		public static void registerInBackground(object context, string objectName, string methodName, string senderId)
		{
			com.unity3d.player.UnityPlayer.UnitySendMessage(objectName, methodName, Guid.NewGuid().ToString("N"));
		}
	}
}

namespace com.bradefen.util
{
	public static class Util
	{
		public static int statusBarHeight = 63;
		public static int navigationBarHeight = 126;
		public static float brightness = 0.5f;
		public static string clipboard = string.Empty;

		public static int getStatusBarHeight() { return statusBarHeight; }
		public static int getNavigationBarHeight() { return navigationBarHeight; }
		public static string getDeviceInfo() { return android.os.Build.MANUFACTURER + " " + android.os.Build.MODEL + " Android " + android.os.Build.VERSION.RELEASE; }
		public static void SetBrightness(float value) { brightness = value; Engine.Print("brightness: " + value); }
		public static float GetBrightness() { return brightness; }
		public static long GetAvailableStorageSize() { return new DriveInfo(Path.GetFullPath(android.app.Activity.dataDir)).AvailableFreeSpace; }
		public static void CopyToClipboard(string text) { clipboard = text; Engine.Print("clipboard: " + text); }
	}

	public static class MainActivity
	{
		public static bool rotateLock;
		public static void EnableRotateLockMan(bool isEnable) { rotateLock = isEnable; Engine.Print("rotate lock: " + isEnable); }
	}
}
