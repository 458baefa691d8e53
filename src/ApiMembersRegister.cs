/*
 * Registers a user: the constructor either generates a new UUID or stores the given one in
 * UserManager, then issues a GET to the register endpoint. The parsed Response only reports
 * whether the server's error code was API_OK.
 */
using System;
using LitJson;

/// <summary>ユーザ登録API通信</summary>
public class ApiMembersRegister : ApiConnection {
	const string API = "api_members/register";

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="uuid">UUID。nullの場合は新規登録。</param>
	public ApiMembersRegister(string uuid = null, string debugString = "api_members/register") {
		// Only null asks for a fresh UUID; any other value, even an empty string, is passed to
		// setUUID.
		if (uuid == null) {
			UserManager.generateUUID("RELEASE");
		}
		else {
			UserManager.setUUID(uuid, "RELEASE");
		}
		ApiRequest(API, "GET", null, debugString, ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU);
	}

	/// <summary>データ解析</summary>
	private Response mRes;
	private void Convert() {
		mRes = new Response();

		mRes.isError = (GetErrorCode() != (int)RESULT.API_OK);
	}
	/// <summary>データ解析</summary>
	public Response res {
		get {
			if (!cache) {
				Convert();
				cache = true;
			}
			return mRes;
		}
	}

	/// <summary>通信データを破棄</summary>
	public override void Dispose() {
		base.Dispose();
		mRes = null;
	}

	// ------------------------------------------------------------
	// 応答クラス
	public class Response {
		public bool isError;
	}
}
