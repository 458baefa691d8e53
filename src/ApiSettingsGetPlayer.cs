/*
 * Fetches player settings with a GET, optionally for a given member id, and on the first read of
 * res copies id, name, money and the sound, effect and push flags into UserManager. A non-OK error
 * code sets hasErrorNo, while a failure reading the JSON leaves it false.
 */
using System.Collections.Generic;
using System;
using LitJson;

/// <summary>会員情報取得</summary>
public class ApiSettingsGetPlayer : ApiConnection
{
	const string API = "api_settings/get_player";

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public ApiSettingsGetPlayer(int memberId = -1, string debugString = "api_settings/get_player")
	{
		Dictionary<string, string> param = new Dictionary<string, string>();
		// -1 means no member_id parameter and an empty dictionary is sent; memberId 42 adds
		// member_id = "42".
		if (memberId != -1) {
			param.Add("member_id", memberId.ToString());
		}
		ApiRequest(API, "GET", param, debugString, ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU);
	}


	private Response mRes;
	private void Convert() {
		mRes = new Response();

		if (GetErrorCode() == (int)RESULT.API_OK) {
			try {
				JsonData json = GetJsonData();

				// Fields are copied one by one, so an exception part-way leaves the earlier
				// UserManager values already updated.
				UserManager.memberId = json.GetInt("id");
				UserManager.username = json.GetString("name");
				UserManager.money = json.GetInt("money");
				UserManager.isEnableBGM = json.GetBoolInt("sound");
				UserManager.isEnableSE = json.GetBoolInt("effect");
				UserManager.isEnablePush = json.GetBoolInt("push_notice");

				mRes.isError = false;
			}
			catch (Exception e) {
				mRes.isError = true;
				mRes.hasErrorNo = false;
			}
		}
		else {
			mRes.isError = true;
			mRes.hasErrorNo = true;
		}
	}

	public Response res	{
		get	{
			if (!cache) {
				Convert();
				cache = true;
			}
			return mRes;
		}
	}

	public override void Dispose()	{
		base.Dispose();
		mRes = null;
	}

	// ------------------------------------------------------------
	// 応答クラス
	public class Response {
		public bool				isError;
		public bool				hasErrorNo;
	}
}
