/*
 * Runs Unity IAP purchases for consumable products listed by the server. CheckInitSystem loads the
 * product list, initializes Unity Purchasing and then replays purchases whose receipts are still
 * pending; BuyProductID starts a purchase, waits for the store callback and sends each purchased
 * receipt to the server through ApiPaymentsEndtrans before confirming it with the store. iapStat
 * tells a coroutine when the awaited callback has arrived, pendingProducts carries products from
 * ProcessPurchase or a receipt scan to the server step, and isActive and isError let callers poll
 * a job.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

using DG.Tweening;

using LitJson;

/** IAP管理 */
public class IAPManager : SingletonMonoBehaviour<IAPManager>, IStoreListener {
	// ========================================================================================
	// プロトタイプ
	// ========================================================================================
	public enum InitResult {
		/// <summary>
		/// Moves from READY to PROCESSING when InitSystem starts, and to END once the startup
		/// restore has finished.
		/// </summary>
		READY,
		PROCESSING,
		END
	}
	/// <summary>
	/// Outcome of the latest purchase: PROCESSING from BuyProductID until Buying, a store failure
	/// callback or the server step sets the final value.
	/// </summary>
	public enum BuyResult {
		PROCESSING,
		SUCCESS,
		FAILURE,
		FAILURE2,
		CANCEL,
		INIT_FAILED,
	}
	/// <summary>
	/// BUSY is set just before a store call; OnInitialized and ProcessPurchase move it to DONE, and
	/// OnInitializeFailed and OnPurchaseFailed move it to ERROR.
	/// </summary>
	private enum IapStat {
		BUSY,
		DONE,
		ERROR,
	}

	// ========================================================================================
	// 定数
	// ========================================================================================
	private const string TAG = "IAPMan";
	private const string TAGd = "IAPMan - ";

	// ========================================================================================
	// 変数定義
	// ========================================================================================
	/** IAP用コントローラ */
	private IStoreController mStoreController;
	/** IAP用エクステンション */
	private IExtensionProvider mStoreExtensionProvider;

	/// <summary>初期化状態</summary>
	[ShowOnlyAttribute] public InitResult initResult = InitResult.READY;
	/// <summary>
	/// isActive is true while an init, buy or restore job runs; callers poll it to know when the
	/// job is over, then read isError to know whether it failed.
	/// </summary>
	[ShowOnlyAttribute] public bool isActive;
	[ShowOnlyAttribute] public bool isError;
	[ShowOnlyAttribute] public BuyResult buyResult;

	/// <summary>
	/// Set true only by OnInitialized; every job checks it first and ends without touching the
	/// store controller when it is false.
	/// </summary>
	[ShowOnlyAttribute] private bool canBuy;
	/// <summary>
	/// Products waiting for server confirmation, filled by ProcessPurchase during a purchase or by
	/// a receipt scan during a restore.
	/// </summary>
	private List<Product> pendingProducts = new List<Product>();
	/// <summary>
	/// 0 for PurchasingUnavailable, 1 for NoProductsAvailable, 2 otherwise; its default 0 means a
	/// buy before any init callback also reports INIT_FAILED.
	/// </summary>
	private int initFailedType;

	// ========================================================================================
	// ステータス
	// ========================================================================================
	public List<ApiPaymentsProductList.Product> products = new List<ApiPaymentsProductList.Product>();
	[ShowOnlyAttribute] public string statErrorMess = string.Empty;
	private IapStat iapStat;

	/// <summary>
	/// initIapStat must run before the store call it waits on, so WaitWhile keeps blocking until
	/// the matching callback changes the state.
	/// </summary>
	private void initIapStat() {
		iapStat = IapStat.BUSY;
	}
	private bool isIapStatWait() {
		return iapStat == IapStat.BUSY;
	}
	private bool isIapStatDone() {
		return iapStat == IapStat.DONE;
	}
	private bool isIapStatError() {
		return iapStat == IapStat.ERROR;
	}
	private void doneIapStat() {
		iapStat = IapStat.DONE;
		this.statErrorMess = string.Empty;
	}
	private void errorIapStat(string e = "") {
		iapStat = IapStat.ERROR;
		this.statErrorMess = e;
	}

	// ========================================================================================
	// パブリック用プロトタイプメソッド
	// ========================================================================================
	private void Awake() {
		instance = this;
		isSystem = true;

		this.products.Clear();
		this.pendingProducts.Clear();
	}

	/// <summary>
	/// Enabling clears the job flags and canBuy, so buying stays blocked until OnInitialized runs.
	/// </summary>
	private void OnEnable() {
		jobInit();
		this.canBuy = false;
	}

	private void OnDisable() {
		this.canBuy = false;
		jobEnd();
	}
	private void jobInit() {
		this.isActive = false;
		this.isError = false;
	}
	private void jobStart() {
		this.isActive = true;
		this.isError = false;
	}
	private void jobEnd() {
		this.isActive = false;
		this.isError = false;
	}
	private void jobError() {
		this.isActive = false;
		this.isError = true;
	}

	// ========================================================================================
	// 初期化
	// ========================================================================================
	public void CheckInitSystem() {
		StartCoroutine(InitSystem());
	}

	/// <summary>
	/// Runs Initializing and then FirstRestoring, polling isActive between them; initResult becomes
	/// END only after both waits.
	/// </summary>
	private IEnumerator InitSystem() {
		IAPManager.instance.initResult = InitResult.PROCESSING;

		// IAPの初期化
		this.Initialize();

		float timeout = 0.0f;
		// Waits for Initializing for at most Constant.TimeOut.IAP seconds, measured by summing
		// frame times, and moves on even if Initializing is still running.
		while (IAPManager.instance.isActive) {
			timeout += Time.deltaTime;
			if (timeout > Constant.TimeOut.IAP) {
				break;
			}
			yield return null;
		}

		// 【リカバリ】レシートが未初期化な商品等があれば、リカバリを行う
		IAPManager.instance.FirstRestore();
		while (IAPManager.instance.isActive) {
			yield return null;
		}

		IAPManager.instance.initResult = InitResult.END;
		yield break;
	}

	// ========================================================================================
	// 初期化
	// ========================================================================================
	/** 初期化 */
	private void Initialize() {
		jobStart();
		StartCoroutine(Initializing());
	}
	/** 初期化 */
	private IEnumerator Initializing() {
		// The list is rebuilt from the server; if the product list call fails, products stays
		// empty and nothing is added to the builder.
		this.products.Clear();
		using (ApiPaymentsProductList con = new ApiPaymentsProductList("api_payments/product_list")) {
			yield return con;
			if (!con.IsError() && con.res != null) {
				{
					int max = con.res.products.Count;
					for (int i = 0; i < max; i++) {
						ApiPaymentsProductList.Product obj = con.res.products[i];
						// Each entry is copied into a new Product, so the list holds no objects
						// from con, which the using block disposes.
						ApiPaymentsProductList.Product item = new ApiPaymentsProductList.Product();
						item.productId = obj.productId;
						item.name = obj.name;
						item.coin = obj.coin;
						item.price = obj.price;
						item.amount = obj.amount;
						this.products.Add(item);
					}
				}
			}
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// 公開鍵
		string base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		builder.Configure<IGooglePlayConfiguration>().SetPublicKey(base64EncodedPublicKey);

		// 登録商品を追加
		{
			int max = this.products.Count;
			for (int i = 0; i < max; i++) {
				// Every product is registered as Consumable, the type Restoring filters on.
				builder.AddProduct(this.products[i].productId, ProductType.Consumable);
			}
		}

		// IAP Initialize開始
		initIapStat();
		UnityPurchasing.Initialize(this, builder);

		// No time limit here; only OnInitialized or OnInitializeFailed moving the state out of
		// BUSY ends this wait.
		yield return new WaitWhile(() => {
			return isIapStatWait();
		});

		yield return new WaitForSeconds(0.1f);

		// An init failure ends the job with isError true; canBuy stays false, so later buys end
		// early.
		if (isIapStatError()) {
			jobError();
			yield break;
		}

		// 成功終了
		jobEnd();
		yield break;
	}

	// ========================================================================================
	// 購入処理
	// ========================================================================================
	/** アイテムの購入 */
	public void BuyProductID(string productId) {
		buyResult = BuyResult.PROCESSING;
		StartCoroutine(Buying(productId));
	}

	/** 購入 */
	private IEnumerator Buying(string productId) {
		// jobStart clears isError, so an error from an earlier job does not carry over into this
		// purchase.
		jobStart();
		this.statErrorMess = string.Empty;
		// With canBuy false, initFailedType 0 gives INIT_FAILED and 1 or 2 give FAILURE; the job
		// ends without setting isError.
		if (!this.canBuy) {
			buyResult = (this.initFailedType == 0) ?
				BuyResult.INIT_FAILED : BuyResult.FAILURE;
			jobEnd();
			yield break;
		}

		initIapStat();
		if (!isError) {
			this.pendingProducts.Clear();
			try {
				if (this.mStoreController != null && this.mStoreExtensionProvider != null) {
					Product product = this.mStoreController.products.WithID(productId);
					if (product != null && product.availableToPurchase) {
						// The store answers later through ProcessPurchase or OnPurchaseFailed,
						// which end the wait below.
						this.mStoreController.InitiatePurchase(product);
					}
					else {
						buyResult = BuyResult.FAILURE;
						this.isError = true;
					}
				}
				else {
					buyResult = BuyResult.FAILURE;
					this.isError = true;
				}
			}
			catch (Exception e) {
				buyResult = BuyResult.FAILURE;
				this.isError = true;
			}
		}

		// 購入処理完了待ち
		if (!isError) {
			yield return new WaitWhile(() => {
				return isIapStatWait();
			});

			// 購入完了
			if (isIapStatDone()) {
				// 購入情報をサーバーに通知し必要情報を処理を行う
				{
					int max = this.pendingProducts.Count;
					for (int i = 0; i < max; i++) {
						yield return StartCoroutine(ConfirmServerUnityIAP(this.pendingProducts[i]));
						if (this.isError) {
							break;
						}
					}
				}
			}
			else {
				// ERROR comes from OnPurchaseFailed, which has already set buyResult to CANCEL or
				// FAILURE.
				this.isError = true;
			}
		}
		
		if (isError) {
			jobError();
			yield break;
		}

		// 成功終了
		jobEnd();
		yield break;
	}

	// ========================================================================================
	// 成功していない商品購入処理をやり直す
	// ========================================================================================
	public void Restore() {
		StartCoroutine(Restoring());
	}

	/** 成功していない商品購入処理をやり直す */
	private IEnumerator Restoring() {
		jobStart();

		if (!this.canBuy) {
			jobEnd();
			yield break;
		}
		initIapStat();

		if (!isError) {
			this.pendingProducts.Clear();

			foreach (var product in this.mStoreController.products.all) {
				if (product.hasReceipt && product.definition.type == ProductType.Consumable) {
					this.pendingProducts.Add(product);
				}
			}

			// 成功していない商品購入処理をやり直す
			{
				int max = this.pendingProducts.Count;
				// The loop does not stop on failure, but once isError is true
				// ConfirmServerUnityIAP skips its server call, so products after the first failure
				// stay pending.
				for (int i = 0; i < max; i++) {
					yield return StartCoroutine(ConfirmServerUnityIAP(this.pendingProducts[i]));
				}
			}
			this.pendingProducts.Clear();
		}

		if (isError) {
			jobError();
			yield break;
		}

		// 成功終了
		jobEnd();
		yield break;
	}

	// ========================================================================================
	// 過去レシートのチェック(起動時用)
	// ========================================================================================
	/** 起動時 */
	public void FirstRestore() {
		StartCoroutine(FirstRestoring());
	}

	/** 過去レシートのチェック(起動時用) */
	private IEnumerator FirstRestoring() {
		jobStart();

		if (!this.canBuy) {
			jobEnd();
			yield break;
		}

		this.pendingProducts.Clear();
		foreach (Product product in this.mStoreController.products.all) {
			if (product.hasReceipt) {
				this.pendingProducts.Add(product);
			}
		}

		// 成功していない商品購入処理をやり直す
		{
			int max = this.pendingProducts.Count;
			for (int i = 0; i < max; i++) {
				yield return StartCoroutine(ConfirmServerUnityIAP(this.pendingProducts[i]));
			}
		}
		this.pendingProducts.Clear();

		if (isError) {
			jobError();
			yield break;
		}

		// 成功終了
		jobEnd();
		yield break;
	}

	// ========================================================================================
	// デバッグ用（消費）
	// ========================================================================================
	/** レシートクリアのデバッグ用 */
	public void DebugReceiptClear() {
		StartCoroutine(DebugReceiptClearing());
	}

	/// <summary>レシートクリアのデバッグ用</summary>
	private IEnumerator DebugReceiptClearing() {
		jobStart();

		if (!this.canBuy) {
			jobEnd();
			yield break;
		}
		initIapStat();

		if (!isError) {
			foreach (Product product in this.mStoreController.products.all) {
				if (product.hasReceipt) {
					this.mStoreController.ConfirmPendingPurchase(product);
				}
			}
		}

		if (isError) {
			jobError();
			yield break;
		}

		// 成功終了
		jobEnd();
		yield break;
	}

	// ========================================================================================
	// サーバー通知
	// ========================================================================================
	/** 購入情報をサーバーに通知する */
	private IEnumerator ConfirmServerUnityIAP(Product purchasedProduct) {
		// 商品ID
		string productId = null;
		string purchase = null;
		string signature = null;
		try {
			productId = purchasedProduct.definition.id;
			JsonData json = JsonMapper.ToObject(purchasedProduct.receipt);
			JsonData payload = JsonMapper.ToObject((string)json["Payload"]);
			purchase = JsonMapper.ToObject((string)payload["json"]).ToJson();
			signature = (string)payload["signature"];
		}
		catch (Exception e) {
			buyResult = BuyResult.FAILURE;
			isError = true;
		}

		// 購入通知処理
		if (!isError) {
			//成功
			using (ApiPaymentsEndtrans con = new ApiPaymentsEndtrans(productId, purchase, signature, 
					"api_payments/iab_endtrans")) {
				yield return con;
				// 終了確認（完了待ち）
				if (!con.IsError()) {
					// 成功
					if (con.res.isCompleted) {
						buyResult = BuyResult.SUCCESS;
						// The purchase is confirmed only after the server reports completion, so
						// until then Unity IAP keeps it pending and its receipt shows up in later
						// restore scans.
						this.mStoreController.ConfirmPendingPurchase(purchasedProduct);
					}
					else {
						//購入失敗
						buyResult = BuyResult.FAILURE;
						isError = true;
						this.statErrorMess = string.Empty;
					}
				}
				else {
					buyResult = BuyResult.FAILURE;
					isError = true;
					// For example, error code 500 gives the server message, a new line and
					// "[エラーコード:500]".
					this.statErrorMess = con.GetErrorMessage() + "\n[エラーコード:" + con.GetErrorCode() + "]";
				}
			}
		}
	}

	// ========================================================================================
	// IAPからのコールバック
	// ========================================================================================
	/** 初期化完了 */
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		// Keeps the controller and extensions for later jobs and releases the Initializing wait.
		canBuy = true;
		this.mStoreController = controller;
		this.mStoreExtensionProvider = extensions;
		doneIapStat();
	}

	/** 初期化失敗 */
	public void OnInitializeFailed(InitializationFailureReason error) {
		canBuy = false;

		// 取得失敗
		switch (error) {
		case InitializationFailureReason.PurchasingUnavailable:
			// Ask the user if billing is disabled in device settings.
			initFailedType = 0;
			break;
		case InitializationFailureReason.NoProductsAvailable:
			initFailedType = 1;
			break;
		case InitializationFailureReason.AppNotKnown:
		default:
			initFailedType = 2;
			break;
		}
		errorIapStat("INITIALIZE NG");
	}
	
	/** 購入完了 */
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		// Returning Pending keeps the transaction open until ConfirmServerUnityIAP calls
		// ConfirmPendingPurchase after the server accepts it.
		this.pendingProducts.Add(args.purchasedProduct);

		doneIapStat();
		
		return PurchaseProcessingResult.Pending;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
		// Only UserCancelled maps to CANCEL; every other reason is FAILURE.
		if (failureReason == PurchaseFailureReason.UserCancelled) {
			buyResult = BuyResult.CANCEL;
		}
		else {
			buyResult = BuyResult.FAILURE;
		}
		errorIapStat("PURCHASE NG");
	}
}
