using UnityEngine;
using System.Collections;

/// <summary>タイトル画面</summary>
public class TitleActivity : SingletonMonoBehaviour<TitleActivity> {
	// =============================================================================
	// プロトタイプ
	// =============================================================================
	private enum COROUTINE {
		MAIN = 0,
	}

	// =============================================================================
	// 定数
	// =============================================================================
	private const string TAG = "TitleActivity";

	// =============================================================================
	// 
	// =============================================================================
	/// <summary>初期化</summary>
	void Awake() {
		instance = this;
	}

	/// <summary>スタートボタン</summary>
	public void OnClickStart() {
		DoubleClick.Check(() => {
			execCoroutine((int)COROUTINE.MAIN, jobLogin());
		});
	}

	/// <summary>
	/// Registers when no UUID is stored, logs in and reads the player, then hands the start page to
	/// GameActivity. A failed call shows its error and stays on the title.
	/// </summary>
	IEnumerator jobLogin() {
		IndicatorManager.isDisp = true;

		// 会員登録
		if (UserManager.getUUID("RELEASE").IsNullOrEmpty()) {
			using (ApiMembersRegister con = new ApiMembersRegister()) {
				yield return con;
				if (con.IsError() || con.res.isError) {
					showError(con);
					yield break;
				}
			}
		}

		// ログイン
		using (ApiMembersLogin con = new ApiMembersLogin()) {
			yield return con;
			if (con.IsError() || con.res.isError) {
				showError(con);
				yield break;
			}
		}

		// 会員情報
		using (ApiSettingsGetPlayer con = new ApiSettingsGetPlayer()) {
			yield return con;
			if (con.IsError() || con.res.isError) {
				showError(con);
				yield break;
			}
		}

		// 課金の初期化
		if (IAPManager.instance.initResult == IAPManager.InitResult.READY) {
			IAPManager.instance.CheckInitSystem();
		}

		IndicatorManager.isDisp = false;
		GameActivity.instance.callbackInterruptWebView(TAG, Config.WebView.startPage);
	}

	/// <summary>通信エラー表示</summary>
	private void showError(ApiConnection con) {
		IndicatorManager.isDisp = false;
		NativeDialogObject.ShowDialog(con.GetErrorTitle(), con.GetErrorMessage(), "OK", null, null, (int no) => {});
	}
}
