/*
 * Starts at Awake a chain of two coroutines on one slot: the first asks the native side whether
 * Google Play services are usable and offers a retry dialog after a cancel, the second requests a
 * push token, waits for it with a time limit and sends it to the server with ApiSettingsSetPlayer.
 * Native code reports back through onCancelGcmGooglePlay and onPostGcmToken, which only set flags
 * or store the token for the coroutines to read. When the chain ends, the component removes
 * itself.
 */
using UnityEngine;
using System.Collections;

/// <summary>プッシュ通知全体管理</summary>
public class PushTokenManager : SingletonMonoBehaviour<PushTokenManager> {
	// =============================================================================
	// プロトタイプ
	// =============================================================================
	private enum COROUTINE {
		MAIN = 0,
	}

	// =============================================================================
	// 定数
	// =============================================================================
	private const string TAG = "PushTokenMan";
	private const string TAGd = "PushTokenMan - ";

	// =============================================================================
	// 変数
	// =============================================================================
	public bool isCheckEndGooglePlayService;

	private bool isCancelGcmGooglePlay;
	private bool isPostGcmToken;

	// =============================================================================
	// 共通メソッド
	// =============================================================================
	private void execCoroutine(COROUTINE _co, IEnumerator _job) {
		// These wrappers pass the enum value as the int slot the base class methods take.
		base.execCoroutine((int)_co, _job);
	}
	private Coroutine nextCoroutine(COROUTINE _co, IEnumerator _job) {
		return base.nextCoroutine((int)_co, _job);
	}

	// =============================================================================
	// 
	// =============================================================================
	/// <summary>初期化</summary>
	void Awake() {
		instance = this;
		isSystem = true;

		isCheckEndGooglePlayService = false;
		execCoroutine(COROUTINE.MAIN, checkGooglePlayService());
	}

	IEnumerator checkGooglePlayService() {
		for (;;) {
			isCancelGcmGooglePlay = false;
			// Passes this object's name and the cancel callback's name so the native side can call
			// back.
			string result = Util.checkPlayServices(name, "onCancelGcmGooglePlay");
			yield return null;

			if (result.Contains("true", "false")) {
				break;
			}

			// No time limit: the loop stays here until the cancel callback arrives.
			yield return new WaitUntil(() => { return isCancelGcmGooglePlay; });

			bool isDialogEnd = false;
			bool isRetry = false;
			NativeDialogObject.ShowDialog(
				 "Google Play開発者サービス",
				 "再度チェックしますか？\n" +
				 "Google Play 開発者サービスが\n" +
				 "更新されていない場合、\n" +
				 "PUSH通知がアプリの設定に\n" +
				 "関わらず受け取ることができません。\n" +
				 "その他、Google Playに関わるサービスが\n" +
				 "ご利用になれない可能性があります。",
				 "はい",
				 "いいえ",
				 null,
				(int no) => {
					// Button 0 (はい) retries the check; any other answer leaves the loop.
					isRetry = no == 0;
					isDialogEnd = true;
				}
			);
			yield return new WaitUntil(() => { return isDialogEnd; });

			if (!isRetry) {
				break;
			}
		}

		isCheckEndGooglePlayService = true;
		execCoroutine(COROUTINE.MAIN, checkPushToken());
		yield break;
	}

	IEnumerator checkPushToken() {
		isPostGcmToken = false;
		Util.getGcmRegistrationId(name, "onPostGcmToken");

		float timeout = 0;
		// Polls for the token callback for at most Constant.TimeOut.PUSH_TOKEN seconds; the token
		// UserManager returns is checked afterwards either way.
		while (!isPostGcmToken) {
			timeout += Time.deltaTime;
			if (timeout > Constant.TimeOut.PUSH_TOKEN) {
				break;
			}
			yield return null;
		}

		if (UserManager.getPushToken().IsNullOrEmpty()) {
			// トークン取得失敗
		}
		else {
			// サーバにトークンを送信
			using (ApiSettingsSetPlayer con = new ApiSettingsSetPlayer(new string[]{ "token" }, "PushTokenMan - jobTitle")) {
				yield return con;

				// Success and both failure cases leave the flow unchanged; the component is
				// destroyed afterwards in every case.
				if (con.IsError() || (con.res.isError && con.res.hasErrorNo)) {
					// 通信失敗
				}
				else if (con.res.isError && !con.res.hasErrorNo) {
					// サーバ内エラー
				}
			}
		}

		yield return null;
		// Destroy(this) removes only this component, not its GameObject.
		Destroy(this);
	}

	/// <summary>キャンセルコールバック</summary>
	public void onCancelGcmGooglePlay(string id) {
		isCancelGcmGooglePlay = true;
	}
	/// <summary>トークン取得コールバック</summary>
	public void onPostGcmToken(string id) {
		UserManager.setPushToken(id);
		isPostGcmToken = true;
	}
}
