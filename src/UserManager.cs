/*
 * Static holder for the current user's session values and setting flags, plus UserPrefs-backed
 * accessors for per-server UUIDs, the push token, brightness and the URL scheme. Every accessor
 * calls UserPrefs.begin before reading or writing, and every setter ends with commit.
 */
using UnityEngine;

public static class UserManager
{
    public static string username = string.Empty;
    public static int memberId = 0;
    public static int money = 0;

    public static bool isEnableBGM = true;
    
    public static bool isEnableSE = true;
    
    public static bool isEnablePush = true;
    
    public static bool isEnableWebViewClearCache = false;

    /* TOKEN */
    public static string getUUID(string serverName = "")
    {
        // The key gets a server suffix: serverName "api" reads "UUID-api", while empty or null
        // reads plain "UUID".
        if (!string.IsNullOrEmpty(serverName))
        {
            serverName = "-" + serverName;
        }

		UserPrefs.begin ();
        return UserPrefs.getString("UUID" + serverName, string.Empty);
    }
    
    public static void setUUID(string uuid, string serverName = "")
    {
        if (!string.IsNullOrEmpty(serverName))
        {
            serverName = "-" + serverName;
        }
        
		UserPrefs.begin ();
        UserPrefs.setString("UUID" + serverName, uuid);
        UserPrefs.commit();
    }
    
    public static void generateUUID(string serverName = "")
    {
        if (!string.IsNullOrEmpty(serverName))
        {
            serverName = "-" + serverName;
        }
        
        // The new 32-hex-digit id is stored but not returned; callers read it back with getUUID.
        string value = Util.randomUUID();

		UserPrefs.begin ();
        UserPrefs.setString("UUID" + serverName, value);
        UserPrefs.commit();
    }

    /* PushToken */
    public static string getPushToken()
    {
		UserPrefs.begin ();
        // Default is null, so callers can tell a missing token from an empty one.
        return UserPrefs.getString("PushToken", null);
    }
    
    public static void setPushToken(string value)
    {
		UserPrefs.begin ();
        UserPrefs.setString("PushToken", value);
        UserPrefs.commit();
    }

    /* 明るさ */
    public static void setBrightness(float val)
    {
		UserPrefs.begin ();
        // Stored as text via float.ToString and read back with float.Parse, both using the current
        // culture.
        UserPrefs.setString("Brightness", val.ToString());
        UserPrefs.commit();
    }
    
    public static float getBrightness()
    {
		UserPrefs.begin ();
        // With nothing stored, the default 0.5 is formatted then parsed back.
        string val = UserPrefs.getString("Brightness", 0.5f.ToString() );
        return float.Parse(val);
    }

    // 値の制限
    public static float limitBrightness(float f) {
        // Examples: 0.05 becomes 0.1, 0.7 stays, 1.5 becomes 1.0, and a negative value such as
        // -0.2 becomes 1.0 rather than 0.1.
        if (f >= 0.0f && f < 0.1f) {
            // 0.0 fだと前が見えなくなうUIが超暗くなる
            // だから敢えて最低値は 0.1fにする
            f = 0.1f;
        }
        if (f < 0.0f || 1.0 < f) {
            f = 1.0f;
        }
        return f;
    }

    /* URLSCHEME */
    public static string getUrlScheme()
    {
		UserPrefs.begin ();
        return UserPrefs.getString("urlscheme", string.Empty);
    }
    
    public static void setUrlScheme(string urlscheme)
    {
        UserPrefs.begin();
        UserPrefs.setString("urlscheme", urlscheme);
        UserPrefs.commit();
    }
}
