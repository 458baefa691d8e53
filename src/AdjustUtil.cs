/*
 * Starts attribution tracking with a fixed app token, using production only when Config.API.MODE
 * is exactly "RELEASE" and sandbox for any other mode, and sends events by their token.
 */
using com.adjust.sdk;

/// <summary>
/// アトリビューション計測.
/// </summary>
public static class AdjustUtil
{
	private const string APP_TOKEN = "YOUR_ADJUST_APP_TOKEN";

	public static void start()
	{
		AdjustEnvironment environment = (Config.API.MODE == "RELEASE") ? AdjustEnvironment.Production : AdjustEnvironment.Sandbox;
		Adjust.start(new AdjustConfig(APP_TOKEN, environment));
	}

	/// <summary>
	/// イベント送信. 売上は0より大きい場合のみ円で送る.
	/// </summary>
	public static void setEvent(string token, double revenue)
	{
		AdjustEvent adjustEvent = new AdjustEvent(token);
		if (revenue > 0) {
			adjustEvent.setRevenue(revenue, "JPY");
		}
		Adjust.trackEvent(adjustEvent);
	}
}
