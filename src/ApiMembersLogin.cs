/*
 * Requests the member login endpoint with GET and no parameters, and on the first read of res
 * parses the reply into Config.WebView settings and footer entries. The Response flags separate
 * three outcomes: success, a non-OK error code from the server, and a failure while reading the
 * JSON.
 */
using System;
using LitJson;

/// <summary>会員ログインAPI通信</summary>
public class ApiMembersLogin : ApiConnection {
	const string API = "api_members/login";
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public ApiMembersLogin(string debugString = "api_members/login") {
		ApiRequest(API, "GET", null, debugString, ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU);
	}

	/// <summary>データ解析</summary>
	private Response mRes;
	private void Convert() {
		mRes = new Response();

		if (GetErrorCode() == (int)RESULT.API_OK) {
			try {
				JsonData json = GetJsonData();

				Config.WebView.startPage = json.GetString("start_url", string.Empty);
				Config.WebView.token = json.GetString("token", string.Empty);
				Config.WebView.inquiryUrl = json.GetString("inquiry_url", string.Empty);
				Config.WebView.migrationUrl = json.GetString("migration_url", string.Empty);
				Config.WebView.isMigration = json.GetBoolInt("migration");
				Config.WebView.aboutSoundUrl = json.GetString("about_sound_url", string.Empty);

				// フッター
				Config.WebView.footer.Clear();
				// Each footer element is stored under its no value; any exception raised while
				// reading the footer ends in the catch below.
				JsonData footer = json["footer"];
				{
					int max = footer.Count;
					for (int i = 0; i < max; i++) {
						JsonData entry = footer[i];
						int no = entry.GetInt("no", 0, int.MaxValue);
						Config.WebView.FOOTER item = new Config.WebView.FOOTER(){
							name = entry.GetString("name", string.Empty),
							url = entry.GetString("url", string.Empty),
						};
						Config.WebView.footer.Add(no, item);
					}
				}

				mRes.isError = false;
				mRes.hasErrorNo = false;
			}
			catch (Exception e) {
				// A throw part-way leaves the Config.WebView values already assigned above in
				// place; hasErrorNo false marks a read failure rather than a server error code.
				mRes.isError = true;
				mRes.hasErrorNo = false;
			}
		}
		else {
			mRes.isError = true;
			mRes.hasErrorNo = true;
		}
	}
	/// <summary>データ解析</summary>
	public Response res {
		get {
			// Convert runs only on the first read; the inherited cache flag then makes later reads
			// return the same Response.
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
		public bool hasErrorNo;
	}
}
