/*
 * Runs a singleton scene controller around an embedded web view and its footer buttons. Awake
 * starts a boot coroutine that creates the web view off screen and then shows the title prefab.
 * Page JavaScript messages are queued under a lock and drained each frame into jsCmdCallback,
 * which switches scenes, opens the purchase screen, sets badges, changes footer mode or plays
 * sound. Each scene registers cleanup in mDeleteScenePrefab, and the next scene runs that cleanup
 * before it builds its own. The footer mode decides the web view margins so the page stays clear
 * of the footer.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;

public class GameActivity : SingletonMonoBehaviour<GameActivity>
{
	const string TAG = "GameActivity";
	const string TAGd = "GameActivity - ";
	/// <summary>
	/// Bounds footerBadge ids to 1..5, which index TrsFooterBtn at id-1.
	/// </summary>
	const int MAX_FOOTER_BTN = 5;

	/// <summary>
	/// Integer slots for the base coroutine helpers; HideWeb removes the WebViewJS, WebViewURL and
	/// WebViewBGM slots.
	/// </summary>
	protected enum COROUTINE :int {
		Main = 0,
		WebViewJS,
		WebViewURL,
		WebViewBGM,
		FooterButton,
	}

	protected enum SCENE :int {
		UnDefine = 0,
		Title = 1,
		WebView,
		Purchase,
	}
	[SerializeField][ShowOnly]
	SCENE NowScene = SCENE.UnDefine;
	[SerializeField][ShowOnly]
	SCENE OldScene = SCENE.UnDefine;

	[SerializeField]
	GameObject PrefabBadge = null;
	[SerializeField]
	GameObject ObjFooter = null;
	[SerializeField]
	Transform[] TrsFooterBtn = null;
	[SerializeField]
	Sprite[] BrowserButtonImage = null;

	/// <summary>
	/// Hide and Boot both hide the footer, and Boot also pushes the web view below the screen with
	/// a top margin of Screen.height. Tutorial enables only the first button, and the JS "sw" value
	/// is parsed into this type.
	/// </summary>
	protected enum DISP_FOOTER :int {
		/// <summary>ボタンを非表示</summary>
		Hide	= 0,

		Normal,

		Tutorial,

		/// <summary>起動</summary>
		Boot	= 10000,
	}

	private PurchaseActivity Purchase = null;
	private WebViewObject WebView = null;
	/// <summary>
	/// Guards jsCmdList between the web view callback that enqueues and UpdateWebViewJS that
	/// dequeues. HideWeb sets both to null, and every user checks for null first.
	/// </summary>
	object lockJsCmdList = new object();
	Queue<string> jsCmdList = new Queue<string>();
	/// <summary>
	/// Passed to the next "sound" command and then reset to false.
	/// </summary>
	private bool isBgmSameCheckThrough = false;
	/// <summary>
	/// Set by UpdateWebViewURL; while true, a Normal footer request is turned into Hide.
	/// </summary>
	private bool isSceneTutorial = false;
	/// <summary>
	/// OnDownButton records only ids 1 and 5 with the press time; any other press or a click resets
	/// the id to -1.
	/// </summary>
	private int mPressBtnNo = 0;
	private float mPressBtnTime = 0f;

	/// <summary>
	/// Cleanup actions added by the current scene; deleteScenePrefab invokes them once and clears
	/// them.
	/// </summary>
	private event Action mDeleteScenePrefab;

	private delegate void DelegateButtonAction(bool stat, ref bool flag, Transform trs);

	private void execCoroutine(COROUTINE _co, IEnumerator _job) { base.execCoroutine((int)_co, _job); }
	private Coroutine nextCoroutine(COROUTINE _co, IEnumerator _job) { return base.nextCoroutine((int)_co, _job); }

	void Awake()
	{
		// A "Badge" child is added under each footer button at (35, 22); footerBadge later finds
		// it by that name.
		instance = this;

		// フッターボタンにバッジ設置
		for (int i = TrsFooterBtn.Length, idx = 0; idx < i; ++idx) {
			var badge = PrefabUtil.Create<Badge>(PrefabBadge, TrsFooterBtn[idx], false);
			badge.SetPos(35, 22);
		}

		ApiConnection.m_callbackInterrupt += callbackInterruptWebView;

		execCoroutine(COROUTINE.Main, SceneBoot());

		AdjustUtil.start();
	}

	void OnDestroy()
	{
		HideWeb();

		// Removes the handler from the static ApiConnection event so it stops calling into this
		// destroyed object.
		ApiConnection.m_callbackInterrupt -= callbackInterruptWebView;

		base.OnDestroy();
	}

	void OnApplicationPause(bool isPause)
	{
		if (WebView != null) {
			WebView.SetApplicationPause(isPause);
		}
	}

	/// <summary>
	/// Returns true only on a real change; OldScene keeps the previous value.
	/// </summary>
	private bool ChangeScene(SCENE scene)
	{
		if (NowScene != scene) {
			OldScene = NowScene;
			NowScene = scene;
			return true;
		}
		return false;
	}


	// 起動準備コルーチン
	private IEnumerator SceneBoot()
	{
		ChangeScene(SCENE.WebView);

		// Boot keeps the web view off screen while InitWebView runs, and the title starts only
		// after it finishes.
		SetWebViewSize(DISP_FOOTER.Boot);
		yield return nextCoroutine(COROUTINE.Main, InitWebView());

		execCoroutine(COROUTINE.Main, SceneTitle());
	}

	// タイトルコルーチン
	private IEnumerator SceneTitle()
	{
		deleteScenePrefab();
		ChangeScene(SCENE.Title);

		SetWebViewSize(DISP_FOOTER.Boot);
		if (WebView != null) {
			WebView.SetVisibility(false);
		}

		// The OS version is parsed as an integer; at 21 or above the navigation bar is hidden on
		// the title, and the cleanup below shows it again.
		if(int.Parse(Util.getOSVersion(true)) >= 21) {
			AndroidBarMan.navigationBarState = AndroidBarMan.States.Hidden;
		}

		if (SingletonMonoBehaviour<TitleActivity>.instance != null) {
			DestroyImmediate(SingletonMonoBehaviour<TitleActivity>.instance.gameObject);
		}
		PrefabUtil.Create("Prefab/ActivityTitle", this.transform.parent, false);

		mDeleteScenePrefab += () => {
			if (SingletonMonoBehaviour<TitleActivity>.instance != null) {
				DestroyImmediate(SingletonMonoBehaviour<TitleActivity>.instance.gameObject);
			}
			if(int.Parse(Util.getOSVersion(true)) >= 21) {
				AndroidBarMan.navigationBarState = AndroidBarMan.States.Visible;
			}
		};

		yield break;
	}

	// ゲーム画面コルーチン
	private IEnumerator SceneGame(string url)
	{
		// The web view stays hidden behind the indicator until LoadWebViewUrl returns, whether the
		// load finishes or times out.
		deleteScenePrefab();
		ChangeScene(SCENE.WebView);

		SetWebViewSize(DISP_FOOTER.Hide);
		IndicatorManager.isDisp = true;

		WebView.SetVisibility(false);
		yield return nextCoroutine(COROUTINE.Main, LoadWebViewUrl(url));

		IndicatorManager.isDisp = false;
		WebView.SetVisibility(true);
	}


	// WebView (ゲーム画面) -------------------------

	private IEnumerator InitWebView()
	{
		IndicatorManager.isDisp = true;

		var gObj = this.transform.Find("WebViewObject").gameObject;
		WebView = gObj.GetComponent<WebViewObject>();
		// The component is added and initialised only when missing; an existing one is reused
		// without clearing the cache or re-registering the callback. The persistent UserManager
		// flag limits the cache clear to one time.
		if (WebView == null) {
			WebView = gObj.AddComponent<WebViewObject>();

			// 初回のみキャッシュクリア
			if (UserManager.isEnableWebViewClearCache) {
				UserManager.isEnableWebViewClearCache = false;
				WebView.SetClearCache();
			}

			// Recreated because HideWeb sets both fields to null.
			lockJsCmdList = new object();
			jsCmdList = new Queue<string>();
			WebView.Init(msg => {
				if (lockJsCmdList != null) {
					lock (lockJsCmdList) {
						jsCmdList.Enqueue(msg);
					}
				}
			}, false, true);
		}

		WebView.SetVisibility(true);
		// A top margin of the full screen height keeps the page off screen until
		// CoroutineWebViewSize sets real margins.
		WebView.SetMargins(0, Screen.height, 0, 0);
		if (int.Parse(Util.getOSVersion(true)) >= 19) {
			WebView.SetHardwareAccelerated(true);
		}

		execCoroutine(COROUTINE.WebViewJS, UpdateWebViewJS());
		execCoroutine(COROUTINE.WebViewURL, UpdateWebViewURL());

		IndicatorManager.isDisp = false;
		WebView.SetVisibility(false);
		yield break;
	}

	private IEnumerator LoadWebViewUrl(string url, bool isCacheClear = false)
	{
		yield return new WaitForSeconds(0.1f);
		WebView.LoadURL(url, isCacheClear);
		// A remaining timeout at or below zero ends the coroutine early, which has the same effect
		// as finishing.
		using (WaitForWebViewLoad waitLoad = new WaitForWebViewLoad(WebView, 0.5f, 20f)) {
			yield return waitLoad;
			if (waitLoad.m_TimeoutSeconds <= 0f) {
				yield break;
			}
		}
	}



	// webViewの表示サイズを表示されていいるフッターのサイズに合わせる処理
	private void SetWebViewSize(DISP_FOOTER dispFooterType)
	{
		execCoroutine(COROUTINE.FooterButton, CoroutineWebViewSize(dispFooterType));
	}

	private IEnumerator CoroutineWebViewSize(DISP_FOOTER dispFooterType)
	{
		var footer = this.transform.Find<RectTransform>("Footer");
		bool isDispFooter = dispFooterType != DISP_FOOTER.Hide  &&  dispFooterType != DISP_FOOTER.Boot;

		// 初回はフッター非表示なので
		float waitTimer = (dispFooterType == DISP_FOOTER.Hide  ||  dispFooterType == DISP_FOOTER.Boot) ? 0f : 0.2f;
		if (0f < waitTimer) {
			yield return new WaitForSeconds(waitTimer);
		}

		if (isSceneTutorial && dispFooterType == DISP_FOOTER.Normal) {
			dispFooterType = DISP_FOOTER.Hide;
			isDispFooter = false;
		}
		footer.gameObject.SetActive(isDispFooter);

		{
			int max = TrsFooterBtn.Length;
			for (int i=0; i<max; ++i) {
				// Hide and Boot have no case here, so button interactable states stay as they
				// were.
				switch (dispFooterType)
				{
				case DISP_FOOTER.Normal:
					TrsFooterBtn[i].GetComponent<Button>().interactable = true;
					break;

				case DISP_FOOTER.Tutorial:
					TrsFooterBtn[i].GetComponent<Button>().interactable = (i==0);
					break;
				}
			}
		}

		// The footer is still updated when there is no web view; only the margins are skipped.
		if (WebView == null) {
			yield break;
		}

		switch (dispFooterType)
		{
		case DISP_FOOTER.Boot:
			WebView.SetMargins(0, Screen.height, 0, 0);
			break;

		default:
			// Margins scale from a 640-wide layout, and the header is always 0. For example, a
			// 1080-wide screen gives a scale of 1.6875, so a footer 100 high gives a bottom margin
			// of (int)168.75 = 168.
			float _Scale = Screen.width / 640f;

			float _HeaderHeight = 0f * _Scale;
			float _FooterHeight = ((isDispFooter) ? footer.sizeDelta.y : 0) * _Scale;

			WebView.SetMargins(0, 0 + (int)_HeaderHeight, 0, 0 + (int)_FooterHeight);
			break;
		}

	}


	public void HideWeb()
	{
		// Nulling the lock and the queue stops the callback from enqueueing and UpdateWebViewJS
		// from dequeueing. The web view must then go through InitWebView again.
		if (lockJsCmdList != null) {
			lock (lockJsCmdList) {
				if (jsCmdList != null) {
					jsCmdList.Clear();
					jsCmdList = null;
				}
			}
			lockJsCmdList = null;
		}

		if (WebView != null) {
			WebView.SetVisibility(false);
			if (int.Parse(Util.getOSVersion(true)) >= 19) {
				WebView.SetHardwareAccelerated(false);
			}
			Destroy(WebView);
			WebView = null;
		}

		removeCoroutine((int)COROUTINE.WebViewJS);
		removeCoroutine((int)COROUTINE.WebViewURL);
		removeCoroutine((int)COROUTINE.WebViewBGM);
	}

	private void deleteScenePrefab()
	{
		// Clearing after the call makes each registered cleanup run only once.
		if (mDeleteScenePrefab != null) {
			mDeleteScenePrefab();
			mDeleteScenePrefab = null;
		}
	}

	public void OnDownButton(int id)
	{
		if (gameObject.activeSelf == false) { return; }
		if (WebView == null) { return; }

		if (id == 1  ||  id == 5) {
			mPressBtnNo = id;
			mPressBtnTime = Time.time;
		} else {
			mPressBtnNo = -1;
		}
	}

	public void OnClickWebViewButton(int id)
	{
		if (gameObject.activeSelf == false) { return; }
		if (WebView == null) { return; }
		// While on the purchase screen, a click first destroys it through the scene cleanup and
		// returns to the WebView scene.
		if (DoubleClick.Is()  ||  IndicatorManager.isDisp) { return; }

		DoubleClick.Clear(-1.0f);

		// Webview に戻る
		if (NowScene == SCENE.Purchase) {
			if (Purchase != null) {
				deleteScenePrefab();
				ChangeScene(SCENE.WebView);
			}
		}

		switch (id)
		{
		// Footer ids index Config.WebView.footer directly rather than as id-1; id 100 opens the
		// law page; other ids load nothing.
		case 1:	case 2:	case 3:	case 4: case 5:
			WebView.LoadURL(Config.WebView.footer[id].url);
			break;
		case 100:
			WebView.LoadURL(Config.WebView.lawUrl);
			break;
		}

		mPressBtnNo = -1;
	}

	private IEnumerator UpdateWebViewJS()
	{
		// Dequeues at most one message per frame and dispatches it outside the lock.
		while (true) {
			string msg = null;
			if (lockJsCmdList != null  &&  jsCmdList != null)
			{
				lock (lockJsCmdList)
				{
					if (jsCmdList.Count > 0) {
						msg = jsCmdList.Dequeue();
					}
				}
			}
			if (msg.IsNullOrEmpty() == false) {
				jsCmdCallback(msg);
			}

			yield return null;
		}
	}

	private IEnumerator UpdateWebViewURL()
	{
		while (true) {
			{
				float w = 0f;
				// Checks about every 0.1 s of accumulated frame time. For example, path
				// "/tutorials/step1" sets the flag, while "/home/tutorials" clears it.
				while (w < 0.1f) {
					yield return null;
					w += Time.deltaTime;
				}
			}

			if (WebView == null)
				continue;

			string url = WebView.GetUrl();
			if (url.IsNullOrEmpty() == false)
			{
				// チュートリアル判定
				Uri uri = new Uri(url);
				isSceneTutorial = (uri.LocalPath.IndexOf("/tutorials") == 0);
			}
		}
	}

	private IEnumerator UpdateWebViewBGM()
	{
		// Mutes and pauses audio for one frame, then restores volume to 1.
		AudioListener.pause = true;
		AudioListener.volume = 0f;
		yield return null;
		AudioListener.pause = false;
		AudioListener.volume = 1f;
	}


	private void jsCmdCallback(string msg)
	{
		if (msg.IsNullOrEmpty())
			return;

		// Messages arrive URL-escaped; malformed JSON is dropped silently, and a missing "cmd"
		// falls to the no-op default.
		msg = WWW.UnEscapeURL(msg);

		// Json解析
		JsonData json;
		try {
			json = JsonMapper.ToObject(msg);
		} catch (JsonException) {
			return;
		}
		string cmd = JsonDataExtensions.GetString(json, "cmd", string.Empty);

		switch (cmd)
		{
		case "scene":
			// The sub-command is read from the key named like cmd, so
			// {"cmd":"scene","scene":"top"} returns to the title.
			switch (JsonDataExtensions.GetString(json, cmd, string.Empty))
			{
			case "top":
				execCoroutine(COROUTINE.Main, SceneTitle());
				break;

			case "login":
				break;

			case "shop":
				switch (JsonDataExtensions.GetString(json, "url", string.Empty))
				{
				case "PaymentReceiptClear":
					IAPManager.instance.DebugReceiptClear();
					break;

				// The web view is hidden behind the purchase prefab. Its close callback shows and
				// reloads the page, and its cleanup destroys the purchase screen on the next scene
				// change or footer click.
				default:
					if (WebView != null) {
						// 奥にWebをおいて購入画面を開く
						WebView.SetVisibility(false);
						SetWebViewSize(DISP_FOOTER.Normal);
						ChangeScene(SCENE.Purchase);

						Purchase = PrefabUtil.Create<PurchaseActivity>("Prefab/ActivityPurchase", this.transform.parent, false);
						Purchase.callbackClose = () => {
							if (WebView != null) {
								WebView.SetVisibility(true);
								WebView.Reload();
							}
							Purchase = null;
						};

						mDeleteScenePrefab += () => {
							if (SingletonMonoBehaviour<PurchaseActivity>.instance != null) {
								DestroyImmediate(SingletonMonoBehaviour<PurchaseActivity>.instance.gameObject);
							}
						};
					}
					break;
				}
				break;

			case "tutorial_end":
				AdjustUtil.setEvent("YOUR_ADJUST_EVENT_TOKEN", 0);
				WebView.LoadURL(Config.WebView.footer[1].url);
				break;

			default:
				break;
			}
			break;

		case "footerBadge":
			{
				int idx = JsonDataExtensions.GetInt(json, "id", 0);
				// Ids are 1-based, and ids out of range are ignored. For example,
				// {"cmd":"footerBadge","id":3,"cnt":2} sets the badge on TrsFooterBtn[2] to 2.
				if (1 <= idx  &&  idx <= MAX_FOOTER_BTN) {
					int count = JsonDataExtensions.GetInt(json, "cnt", 0);
					var badge = TrsFooterBtn[idx-1].Find<Badge>("Badge");
					badge.Count = count;
				}
			}
			break;

		case "dispFooter":
			{
				// A missing "sw" defaults to 1, which is Normal.
				DISP_FOOTER dispFooterType = EnumExt.ParseNum<DISP_FOOTER>(JsonDataExtensions.GetInt(json, "sw", 1));
				SetWebViewSize(dispFooterType);
			}
			break;

		case "openUrl":
			{
				string url = JsonDataExtensions.GetString(json, "url", string.Empty);
				if (url.IsNullOrEmpty() == false) {
					Application.OpenURL(url);
				}
			}
			break;

		case "openWebView":
			{
				string url = JsonDataExtensions.GetString(json, "url", string.Empty);
				if (url.IsNullOrEmpty() == false) {
					// Reuses the API interrupt path, so the URL opens through SceneGame, whereas
					// "openUrl" hands the URL to the OS.
					callbackInterruptWebView(TAG, url);
				}
			}
			break;

		case "sound":
			{
				string type = JsonDataExtensions.GetString(json, "type", string.Empty);
				SoundManager.instance.playBgm(type, isBgmSameCheckThrough);

				isBgmSameCheckThrough = false;
			}
			break;

		case "dispAcceleration":
			// Only applies below OS 19, because InitWebView always enables acceleration from 19
			// up.
			if (int.Parse(Util.getOSVersion(true)) < 19)
			{
				bool flag = JsonDataExtensions.GetBoolInt(json, "sw", false);
				WebView.SetHardwareAccelerated(flag);
			}
			break;

		case "sceneType":
			break;

		default:
			break;
		}
	}

	public void callbackInterruptWebView(string category, string url)
	{
		// The category is ignored; the URL starts SceneGame on the Main slot.
		execCoroutine(COROUTINE.Main, SceneGame(url));
	}


}
