/*
 * The shop screen. On Start it waits for IAPManager to finish initialising, then adds one list
 * item per product. Clicking an item starts a purchase coroutine that shows the indicator, waits
 * while IAPManager is busy and reports the result by toast or dialog. However the object is
 * destroyed, callbackClose runs once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>購入画面</summary>
public class PurchaseActivity : SingletonMonoBehaviour<PurchaseActivity> {
	// =============================================================================
	// プロトタイプ
	// =============================================================================
	private enum COROUTINE {
		/// <summary>
		/// These values are cast to int and passed to execCoroutine: MAIN is 0 and BUY is 1.
		/// </summary>
		MAIN = 0,
		BUY,
	}

	// =============================================================================
	// 定数
	// =============================================================================
	private const string TAG = "PurchaseActivity";
	private const string ERROR_TITLE = "購入エラー";

	// =============================================================================
	// インスペクタ変数
	// =============================================================================
	[SerializeField] ScrollRectExt scrollList;
	[SerializeField] GameObject prefabItem;

	// =============================================================================
	// 変数
	// =============================================================================
	/// <summary>画面を閉じた時(破棄された時)に呼ばれる</summary>
	public Action callbackClose;

	// =============================================================================
	// 
	// =============================================================================
	/// <summary>初期化</summary>
	void Awake() {
		// The singleton's instance is set as soon as the object wakes, ahead of Start.
		instance = this;
	}

	void Start() {
		execCoroutine((int)COROUTINE.MAIN, jobList());
	}

	void OnDestroy() {
		if (callbackClose != null) {
			callbackClose();
			// It is cleared after the call so a later OnDestroy would not call it twice;
			// base.OnDestroy runs after it.
			callbackClose = null;
		}
		base.OnDestroy();
	}

	/// <summary>閉じるボタン</summary>
	public void OnClickClose() {
		DoubleClick.Check(() => {
			Destroy(gameObject);
		});
	}

	/// <summary>特定商取引法に基づく表記ボタン</summary>
	public void OnClickLaw() {
		// 100 selects the legal notice page, outside the footer buttons' 1 to 5.
		GameActivity.instance.OnClickWebViewButton(100);
	}

	/// <summary>商品一覧. 課金の初期化が終わるまで待つ</summary>
	IEnumerator jobList() {
		// Polled every frame; if initResult never reaches END, the list stays empty.
		yield return new WaitUntil(() => { return IAPManager.instance.initResult == IAPManager.InitResult.END; });

		RectTransform scrollView = scrollList.GetComponent<RectTransform>();
		foreach (ApiPaymentsProductList.Product product in IAPManager.instance.products) {
			RectTransform item = ScrollRectExt.AddItem(prefabItem, scrollList.content);
			item.Find<Text>("Name").text = product.name;
			item.Find<Text>("Coin").text = product.coin + "コイン";
			item.Find<Text>("Price").text = "¥" + product.price;

			// The id is read now, so each item's listener buys its own product.
			string productId = product.productId;
			DoubleClick.AddClickListener(scrollView, item.GetComponent<Button>(), () => {
				execCoroutine((int)COROUTINE.BUY, jobBuy(productId));
			});
		}
	}

	/// <summary>購入</summary>
	IEnumerator jobBuy(string productId) {
		// The indicator stays up from the purchase request until IAPManager.isActive turns false.
		IndicatorManager.isDisp = true;
		IAPManager.instance.BuyProductID(productId);
		yield return new WaitWhile(() => { return IAPManager.instance.isActive; });
		IndicatorManager.isDisp = false;

		// A cancel shows nothing, and any result not named below falls to default. The success
		// toast shows UserManager.money as it stands once the purchase has finished.
		switch (IAPManager.instance.buyResult) {
		case IAPManager.BuyResult.SUCCESS:
			NativeDialogObject.ShowToast("購入が完了しました\n所持コイン：" + UserManager.money);
			break;

		case IAPManager.BuyResult.CANCEL:
			break;

		case IAPManager.BuyResult.INIT_FAILED:
			NativeDialogObject.ShowDialog(ERROR_TITLE, Constant.Error.BUY_INIT_FAILED, "OK", null, null, (int no) => {});
			break;

		default:
			// The store's or the server's reason follows the general message.
			string mess = Constant.Error.BUY_PRODUCT;
			// For example, a store reason is put on its own line under the general purchase error.
			if (!IAPManager.instance.statErrorMess.IsNullOrEmpty()) {
				mess = mess + "\n" + IAPManager.instance.statErrorMess;
			}
			NativeDialogObject.ShowDialog(ERROR_TITLE, mess, "OK", null, null, (int no) => {});
			break;
		}
	}
}
