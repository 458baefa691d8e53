/*
 * Sends the player's chosen local settings to the settings endpoint without retrying. On the first
 * read of res, it copies the returned player fields back into UserManager and records the outcome
 * in a shared response object.
 */
using System.Collections.Generic;
using LitJson;


public class ApiSettingsSetPlayer : ApiConnection
{
	const string API = "api_settings/set_player";
	private ApiSettingsGetPlayer.Response mRes;

	/// <summary>
	/// Each recognised key adds one parameter read from UserManager, and booleans are sent as
	/// "1"/"0". For example, keys {"bgm","push"} with BGM on and push off send sound=1 and
	/// push_notice=0. Unknown keys are ignored, and null keys send no parameters.
	/// </summary>
	public ApiSettingsSetPlayer(string[] keys = null, string debugString = API)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();

		if (keys != null)
		{
			if (System.Array.IndexOf(keys, "name") >= 0)	parameters.Add("name",	 UserManager.username);
			if (System.Array.IndexOf(keys, "bgm") >= 0)		parameters.Add("sound",	 UserManager.isEnableBGM			? "1" : "0");
			if (System.Array.IndexOf(keys, "se") >= 0)		parameters.Add("effect", UserManager.isEnableSE				? "1" : "0");
			if (System.Array.IndexOf(keys, "push") >= 0)	parameters.Add("push_notice", UserManager.isEnablePush		? "1" : "0");
			if (System.Array.IndexOf(keys, "token") >= 0)	parameters.Add("gcm_token", UserManager.getPushToken());
		}

		ApiRequest(API, "GET", parameters, debugString, RETRY_MODE.NO_RETRY_AND_THRU);
	}

	void Convert()
	{
		mRes = new ApiSettingsGetPlayer.Response();

		// On API_OK, missing fields fall back to the defaults shown. A thrown exception sets
		// isError without an error number; a non-OK code sets both flags.
		if (GetErrorCode() == (int)RESULT.API_OK)
		{
			try
			{
				JsonData json = GetJsonData();

				UserManager.memberId			= json.GetInt(		"id",				0);
				UserManager.username			= json.GetString(	"name",				string.Empty);
				UserManager.money				= json.GetInt(		"money",			0);
				UserManager.isEnableBGM			= json.GetBoolInt(	"sound",			false);
				UserManager.isEnableSE			= json.GetBoolInt(	"effect",			false);
				UserManager.isEnablePush		= json.GetBoolInt(	"push_notice",		false);

				mRes.isError = false;
			}
			catch (System.Exception)
			{
				mRes.isError = true;
				mRes.hasErrorNo = false;
			}
		}
		else
		{
			mRes.isError = true;
			mRes.hasErrorNo = true;
		}
	}

	/// <summary>
	/// Convert runs once, guarded by the base cache flag, so later reads return the same object.
	/// </summary>
	public ApiSettingsGetPlayer.Response res { get {
		if (cache == false) {
			Convert();
			cache = true;
		}

		return mRes;
	}}

	public override void Dispose()
	{
		base.Dispose();
		mRes = null;
	}
}
