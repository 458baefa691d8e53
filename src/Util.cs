/*
 * Static helpers for an Android build. Init caches UnityPlayer's current activity, its application
 * context and two app-side Java classes, and many device queries then go through those cached
 * handles over JNI. Others cover MD5 hashing, Unix time conversion, date parsing, child GameObject
 * collection and rectangle hit tests for UI. Init has to run before any method that uses mContext,
 * mActivity, mMainPackage or mUtilPackage, or those calls dereference null. Several platform
 * entries return fixed values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Constant.Google;

public class Util
{
    /// <summary>
    /// mPackage also serves as the initialized marker checked by Init.
    /// </summary>
    public static AndroidJavaClass mPackage = null;
    public static AndroidJavaClass mMainPackage = null;
    public static AndroidJavaClass mUtilPackage = null;
    public static AndroidJavaObject mActivity = null;
    public static AndroidJavaObject mContext = null;

    public static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static void Init()
    {
        // Repeat calls return at once, so the handles are created only once.
        if (mPackage != null)
        {
            return;
        }

        mPackage = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        mActivity = mPackage.GetStatic<AndroidJavaObject>("currentActivity");
        mContext = mActivity.Call<AndroidJavaObject>("getApplicationContext");
        // mMainPackage backs EnableRotateLockMan; mUtilPackage backs the bar heights, device info,
        // brightness and storage calls.
        mMainPackage = new AndroidJavaClass("com.bradefen.util.MainActivity");
        mUtilPackage = new AndroidJavaClass("com.bradefen.util.Util");
    }

    public static string md5(string text)
    {
        byte[] txtArray = System.Text.Encoding.UTF8.GetBytes(text);
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] encArray = md5.ComputeHash(txtArray);
        // BitConverter gives uppercase pairs joined by dashes, so bytes 0xAB 0x01 become "AB-01"
        // and then "ab01"; a full digest ends as 32 lowercase hex characters.
        return System.BitConverter.ToString(encArray).ToLower().Replace("-", string.Empty);
    }

    public static string getStreamingAssetsPath(string path)
    {
        // Joined with "/" and no normalization, so a leading slash in path doubles it.
        return Application.streamingAssetsPath + "/" + path;
    }
    
    public static string getVersionName()
    {
        int GET_META_DATA = 0;
        using (AndroidJavaClass pm = new AndroidJavaClass("android.content.pm.PackageManager"))
        {
            // The GET_META_DATA flag is read from PackageManager instead of hard-coded.
            GET_META_DATA = pm.GetStatic<int>("GET_META_DATA");
        }
        string value = string.Empty;
        using (AndroidJavaObject pm = mContext.Call<AndroidJavaObject>("getPackageManager"))
        {
            using (AndroidJavaObject pkgInfo  = pm.Call<AndroidJavaObject>("getPackageInfo", mContext.Call<string>("getPackageName"), GET_META_DATA))
            {
                value = pkgInfo.Get<string>("versionName");
            }
        }
        return value;
    }
    
    public static string getVersionCode()
    {
        int GET_META_DATA = 0;
        using (AndroidJavaClass pm = new AndroidJavaClass("android.content.pm.PackageManager"))
        {
            GET_META_DATA = pm.GetStatic<int>("GET_META_DATA");
        }
        string value = "0";
        using (AndroidJavaObject pm = mContext.Call<AndroidJavaObject>("getPackageManager"))
        {
            using (AndroidJavaObject pkgInfo  = pm.Call<AndroidJavaObject>("getPackageInfo", mContext.Call<string>("getPackageName"), GET_META_DATA))
            {
                // The int versionCode is returned as text.
                value = pkgInfo.Get<int>("versionCode").ToString();
            }
        }
        return value;
    }

    /* 機体名を返却 */
    public static string getDeviceName()
    {
        string manufacturer = string.Empty;
        string model = string.Empty;
        using (AndroidJavaClass build = new AndroidJavaClass("android.os.Build"))
        {
            manufacturer = build.GetStatic<string>("MANUFACTURER");
            model = build.GetStatic<string>("MODEL");
        }
        
        // Avoids repeating the maker: manufacturer "maker" with model "maker X1" gives "Maker
        // x1"'s original text "maker X1" capitalized to "Maker X1", and model "X1" gives "Maker
        // X1"; the prefix test is case-sensitive.
        if (model.StartsWith(manufacturer))
        {
            return capitalize(model);
        }
        return capitalize(manufacturer) + " " + model;
    }

    /* OSバージョン */
    public static string getOSVersion(bool isApiLevel = false)
    {
        string value = string.Empty;
        using (AndroidJavaClass ver = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            // The flag picks the release string or the integer API level as text.
            if (!isApiLevel)
            {
                value = ver.GetStatic<string>("RELEASE");
            }
            else
            {
                value = ver.GetStatic<int>("SDK_INT").ToString();
            }
        }

        return value;
    }

    public static int getOSMajorVersion()
    {
        // Takes the part before the first dot: "8.1.0" gives 8 and "11" gives 11; int.Parse throws
        // on a non-numeric part.
        string[] v = getOSVersion().Split('.');
        return int.Parse(v[0]);
    }

    public static float getOSVersionNumber()
    {
        return 0;
    }

    /* ロケールを保持する */
    public static string getLocale()
    {
        string value = string.Empty;
        using (AndroidJavaClass loc = new AndroidJavaClass("java.util.Locale"))
        {
            using (AndroidJavaObject locale = loc.CallStatic<AndroidJavaObject>("getDefault"))
            {
                // Locale.toString yields forms such as "ja_JP".
                value = locale.Call<string>("toString");
            }
        }
        return value;
    }

    /* タイムゾーン */
    public static string getTimezone()
    {
        string value = string.Empty;
        using (AndroidJavaObject time = new AndroidJavaObject("android.text.format.Time"))
        {
            // CallStatic on the created object calls the static method of its class.
            value = time.CallStatic<string>("getCurrentTimezone");
        }
        return value;
    }
    
    /* UUID */
    public static string randomUUID()
    {
        // Format "N" gives 32 hex digits with no hyphens.
        return Guid.NewGuid().ToString("N");
    }

    /* タブレット判定 */
    public static bool isTablet()
    {
        int value = 0;
        using (AndroidJavaObject resources = mContext.Call<AndroidJavaObject>("getResources"))
        {
            using (AndroidJavaObject configuration = resources.Call<AndroidJavaObject>("getConfiguration"))
            {
                value = configuration.Get<int>("smallestScreenWidthDp");
            }
        }
        // Smallest width of 600 dp or more counts as a tablet: 600 gives true, 599 false.
        return value >= 600;
    }

    /* 画面解像度の取得 */
    public static float getScreenScale()
    {
        float value = 1.0f;
        using (AndroidJavaObject resources = mContext.Call<AndroidJavaObject>("getResources"))
        {
            using (AndroidJavaObject metrics = resources.Call<AndroidJavaObject>("getDisplayMetrics"))
            {
                // DisplayMetrics.density, such as 2.0 or 3.0; stays 1.0 only if the read is
                // skipped.
                value = metrics.Get<float>("density");
            }
        }
        return value;
    }
    
    /* 画面ロック */
    public static void EnableRotateLockMan(bool isEnable)
    {
        mMainPackage.CallStatic("EnableRotateLockMan", isEnable);
    }

    public static void Log(string log)
    {
    }

    // 大文字にする
    static string capitalize(string s)
    {
        // Only the first character is upper-cased: "maker" becomes "Maker", "a" becomes "A", null
        // or empty gives empty.
        if (s == null || s.Length == 0)
        {
            return string.Empty;
        }
        
        string first = "" + char.ToUpper(s[0]);
        if (s.Length > 1)
        {
            first = first + s.Substring(1);
        }
        return first;
    }

    public static void setClipBoard(string value)
    {
        // Builds its own class handle, so this call does not depend on Init.
        using (AndroidJavaClass clip = new AndroidJavaClass("com.bradefen.util.Util"))
        {
            clip.CallStatic("CopyToClipboard", value);
        }
    }
    
    public static string getClipBoard()
    {
        return "unsupport instruction Util.getClipBoard(Android)";
    }
    
    public static string getPackageName()
    {
        return mContext.Call<string>("getPackageName");
    }
    
    public static string getFilesPath()
    {
        string value = string.Empty;
        using (AndroidJavaObject files = mContext.Call<AndroidJavaObject>("getFilesDir"))
        {
            value = files.Call<string>("getCanonicalPath");
        }
        return value;
    }

    public static string getCachePath()
    {
        string value = string.Empty;
        using (AndroidJavaObject cache = mContext.Call<AndroidJavaObject>("getCacheDir"))
        {
            value = cache.Call<string>("getCanonicalPath");
        }
        return value;
    }

    public static string checkPlayServices(string objName = null, string funcName = null)
    {
        string value = string.Empty;
        using (AndroidJavaClass main = new AndroidJavaClass("jp.bradefen.GCM.GCMMain"))
        {
            value = main.CallStatic<string>("checkPlayServices", mActivity, objName, funcName);
        }
        return value;
    }

    public static void getGcmRegistrationId(string obj, string func)
    {
        using (AndroidJavaClass main = new AndroidJavaClass("jp.bradefen.GCM.GCMMain"))
        {
            // The id is not returned here; the Java side receives the target object and method
            // names along with the project number.
            main.CallStatic("registerInBackground", mContext, obj, func, CloudMessage.PROJECT_NUMBER);
        }
    }
    
    public static string getPushNotificationData()
    {
        string userInfo = null;
        using (AndroidJavaObject intent = mActivity.Call<AndroidJavaObject>("getIntent"))
        {
            // Reads the "mid" extra from the launching intent; without it the result stays null.
            if (intent.Call<bool>("hasExtra", "mid"))
            {
                userInfo = intent.Call<string>("getStringExtra", "mid");
            }
        }
        return userInfo;
    }
    
    public static void ClearRemoteNotificationBadge()
    {
        // NOP
    }
    
    public static DateTime? dateFromString(string date, string format = "yyyy-MM-dd HH:mm:ss")
    {
        // Null or empty input gives null, as does any text not matching format, since the catch
        // swallows the parse exception.
        if (string.IsNullOrEmpty(date))
        {
            return null;
        }

        try
        {
            // A null provider makes ParseExact use the current culture.
            return DateTime.ParseExact(date, format, null);
        }
        catch
        {
            return null;
        }
    }
    
    public static DateTime fromUTC(long unixTime)
    {
        // Seconds after unixEpoch as a UTC DateTime: 86400 gives one day after it.
        return unixEpoch.AddSeconds(unixTime);
    }
    
    public static long toUTC(DateTime dateTime)
    {
        // Local and Unspecified kinds are converted as local time first, and the cast truncates,
        // so 90.9 seconds becomes 90.
        dateTime = dateTime.ToUniversalTime();
        return (long)(dateTime.Subtract(unixEpoch)).TotalSeconds;
    }

    public static int GetPlatform()
    {
        return 2;
    }

    public static string GetPlatformName()
    {
        return "Android";
    }
    
    public static float getStatusBarHeight()
    {
        // The Java side returns an int, widened to float here.
        return mUtilPackage.CallStatic<int>("getStatusBarHeight");
    }
    
    public static float getNavigationBarHeight()
    {
        return mUtilPackage.CallStatic<int>("getNavigationBarHeight");
    }
    
    public static string getDeviceInfo()
    {
        return mUtilPackage.CallStatic<string>("getDeviceInfo");
    }

    /// <summary>
    /// 子の取得
    /// </summary>
    public static List<GameObject> GetChildTransforms(GameObject obj)
    {
        List<GameObject> allChildren = new List<GameObject>();
        // The result excludes obj itself and lists descendants depth-first: A with children B
        // (holding C) and D gives B, C, D.
        GetChildTransformsRecursive(obj, ref allChildren);
        return allChildren;
    }
    
    /// <summary>
    /// 再帰的に子の取得
    /// </summary>
    public static void GetChildTransformsRecursive(GameObject obj, ref List<GameObject> allChildren)
    {
        // GetComponentInChildren checks obj first, so this is obj's own Transform.
        Transform parent = obj.GetComponentInChildren<Transform>();
        if (parent.childCount == 0)
        {
            return;
        }

        foreach (Transform child in parent)
        {
            allChildren.Add(child.gameObject);
            GetChildTransformsRecursive(child.gameObject, ref allChildren);
        }
    }
    
    /* インラインメソッド群 */
    /// <summary>
    /// 四角形の中にあるか
    /// </summary>
    public static bool IsInsideRect(Vector2 _Point, Vector2 _Position, Vector2 _Size)
    {
        // x座標が左辺未満か
        if (_Point.x < _Position.x) return false;

        // y座標が下辺未満か
        if (_Point.y < _Position.y) return false;

        // x座標が右辺を超えるか
        if (_Position.x + _Size.x < _Point.x) return false;

        // y座標が上辺を超えるか
        if (_Position.y + _Size.y < _Point.y) return false;

        return true;
    }

    // 矩形同士の交差判定
    public static bool IsIntersectRect(RectTransform _Rect1, RectTransform _Rect2)
    {
        // offsetMin and offsetMax are relative to each rect's anchors, so the comparison only
        // lines up when both share the same anchor frame; touching edges count as intersecting.
        if (_Rect1.offsetMax.x < _Rect2.offsetMin.x) return false;
        if (_Rect2.offsetMax.x < _Rect1.offsetMin.x) return false;
        if (_Rect1.offsetMax.y < _Rect2.offsetMin.y) return false;
        if (_Rect2.offsetMax.y < _Rect1.offsetMin.y) return false;
        return true;
    }
    
    // 四隅の交差判定
    public static bool IsIntersectRect(Vector2 _Center1, Vector2 _Size1, Vector2 _Center2, Vector2 _Size2)
    {
        // 中点を起点に座標を取得
        float rect1_left = _Center1.x - _Size1.x * 0.5f;
        float rect1_right = _Center1.x + _Size1.x * 0.5f;
        float rect1_down = _Center1.y - _Size1.y * 0.5f;
        float rect1_up = _Center1.y + _Size1.y * 0.5f;

        float rect2_left = _Center2.x - _Size2.x * 0.5f;
        float rect2_right = _Center2.x + _Size2.x * 0.5f;
        float rect2_down = _Center2.y - _Size2.y * 0.5f;
        float rect2_up = _Center2.y + _Size2.y * 0.5f;

        //x軸の判定
        if (rect1_right < rect2_left) return false;
        if (rect2_right < rect1_left) return false;

        //y軸の判定
        if (rect1_up < rect2_down) return false;
        if (rect2_up < rect1_down) return false;

        return true;
    }

    // 画面範囲の取得、高さ110%で帰ってくる
    public static Rect GetScreenRect(float _ScreenRectScale)
    {
        // Spans Screen.width by 1.1 times Screen.height from the origin, so a 1080 by 1920 screen
        // gives height 2112.
        return new Rect(
                new Vector2(0, 0),
                new Vector2(
                    Screen.width,
                    Screen.height * 1.1f
                ));
    }

    // 矩形の範囲内に存在しているかどうか
    public static bool IsInsideScreenRect(Rect _ScreenRect, Transform _Transform)
    {
        // 矩形の４頂点を取得
        Vector3[] rectCorners = new Vector3[4];
        // The transform needs a RectTransform; Rect.Contains then tests only the x and y of each
        // world corner.
        _Transform.GetComponent<RectTransform>().GetWorldCorners(rectCorners);

        for (int i = 0; i < 4; i++)
        {
            if (_ScreenRect.Contains(rectCorners[i])) // 四隅が入っていたらそれでＯＫ
            {
                return true;
            }
        }

        // 四隅が入っていなかったら中心点が入っているかどうか判定する
        if (_ScreenRect.Contains(_Transform.position))
        {
            return true;
        }
        
        // リストには含まれていない
        return false;
    }

    public static bool IsInsideScreenPoint(Rect _ScreenRect, Transform _Transform)
    {
        Matrix4x4 matrix = _Transform.localToWorldMatrix;
        // Column 3 of localToWorldMatrix holds the world position, cut to x and y.
        Vector2 v = matrix.GetColumn(3);

        if (_ScreenRect.Contains(v))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 明るさを極端に下げない処理が入っているので注意
    /// </summary>    
    public static void SetBrightness(float _Value) {
        // The value is stored and passed on as given; UserManager.limitBrightness is not applied
        // here.
        UserManager.setBrightness(_Value);
        mUtilPackage.CallStatic("SetBrightness", _Value);
    }

    /// <summary>
    /// 明るさの取得
    /// </summary>
    public static float GetBrightness() {
        // Reads the current value from the Java side, not the one stored in UserManager.
        return mUtilPackage.CallStatic<float>("GetBrightness");
    }

    /* クロスビルド用 */
    public static bool CanOpenSettingApp()
    {
        return false;
    }
    
    public static bool OpenSettingApp()
    {
        return false;
    }

    public static long GetAvailableStorageSize()
    {
        return mUtilPackage.CallStatic<long>("GetAvailableStorageSize");
    }

    public static void WriteImageAlbum(string path, byte[] imageBytes)
    {
		// Delegates to WebViewObject, passing path and bytes through unchanged.
		WebViewObject.WriteImageToGallary (path, imageBytes);
    }
}
