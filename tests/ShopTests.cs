/*
 * Drives the shop scene end to end: a scene command from the web view opens the purchase list, and
 * clicks or direct calls reach IAPManager. Each test then checks IAPManager's buyResult, the
 * logged dialogs and toasts, and the iab_endtrans requests the test server recorded. StoreStandIn
 * sets whether the store pays and whether it initialises, and it keeps a receipt pending until an
 * answer clears it. Answer swaps the reply for one endpoint, so the order of Answer, Buy and
 * Restore calls decides which reply each request gets.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Result = IAPManager.BuyResult;

public class ShopTests : GameTest
{
	const string SHOP = "{\"cmd\":\"scene\",\"scene\":\"shop\"}";
	const string ITEM = "ActivityPurchase/List/Content/Item";
	/// <summary>
	/// The answer succeeds at the API level but reports completed false, so the purchase is not
	/// finished and the receipt stays pending.
	/// </summary>
	const string NOT_COMPLETED = "{\"_sys\":{\"result\":1},\"money\":300,\"completed\":false}";

	static void OpenShop()
	{
		WebView.CallFromJS(SHOP);
		Until(() => GameObject.Find(ITEM) != null);
		Wait(0.1f);
	}

	static void Buy()
	{
		IAPManager.instance.BuyProductID("coin_100");
		// Blocks until IAPManager is no longer active, so callers can read buyResult straight
		// after.
		Until(() => !IAPManager.instance.isActive);
	}

	[Fact]
	public void ShopListsProductsRefusesUnpaidAndCloses()
	{
		SignIn();
		OpenShop();

		// Opening the shop hides the web view, and each way of leaving below shows it again.
		Assert.False(WebView.visibility);
		var names = GameObject.Find("ActivityPurchase/List/Content").transform.Cast<Transform>().Select(t => t.Find<Text>("Name").text);
		Assert.Equal(new[] { "コイン100枚", "コイン500枚" }, names);

		Click(ITEM);
		Until(() => Saw("dialog: 購入エラー / 購入処理中にエラーが発生しました アプリを再起動し再度お試しください"));
		Assert.True(Saw("store: coin_100 not paid"));
		Assert.Equal(Result.FAILURE, IAPManager.instance.buyResult);
		Assert.True(IAPManager.instance.isError);
		// Dismisses the dialog with button 0 so the shop can be clicked again.
		com.jinkyosha.nativedialog.NativeDialog.Press(0);

		Click("ActivityPurchase/CloseButton");
		Assert.Null(PurchaseActivity.instance);
		Assert.True(WebView.visibility);
		Assert.True(Saw("web view: reload https://game.example/mypage"));

		OpenShop();
		// Footer button 4 closes the shop and sends the web view to the gacha page.
		Click("Footer/Button4");
		Assert.Null(PurchaseActivity.instance);
		Assert.True(WebView.visibility);
		Assert.Equal("https://game.example/gacha", WebView.GetUrl());

		OpenShop();
		Click("ActivityPurchase/LawButton");
		Assert.Null(PurchaseActivity.instance);
		Assert.True(WebView.visibility);
		Assert.Equal("https://game.example/law", WebView.GetUrl());
	}

	[Fact]
	public void PaidPurchaseIsConfirmedByServer()
	{
		StoreStandIn.PayForTests(true);
		SignIn();
		OpenShop();

		Click(ITEM);
		Until(() => Saw("toast: 購入が完了しました\n所持コイン：400"));

		var sent = Sent("api_payments/iab_endtrans").Single();
		Assert.Equal("POST", sent.Method);
		Assert.Equal("coin_100", sent.Params["product_id"]);
		Assert.Contains("\"productId\":\"coin_100\"", sent.Params["purchase_data"]);
		Assert.NotEmpty(sent.Params["signature"]);
		Assert.Equal(Result.SUCCESS, IAPManager.instance.buyResult);
		Assert.Equal(400, UserManager.money);
		Assert.False(StoreStandIn.IsPending("coin_100"));
	}

	[Fact]
	public void PendingReceiptsAreRestoredOrCleared()
	{
		StoreStandIn.PayForTests(true);
		SignIn();
		// Answer returns the reply it replaces, which is kept so the completed answer can be put
		// back later.
		string completed = Answer("api_payments/iab_endtrans", NOT_COMPLETED);
		Buy();
		Assert.Equal(Result.FAILURE, IAPManager.instance.buyResult);
		// A not-completed answer fails the purchase with no error message and leaves the receipt
		// pending for a later retry.
		Assert.Empty(IAPManager.instance.statErrorMess);
		Assert.True(StoreStandIn.IsPending("coin_100"));

		Answer("api_payments/iab_endtrans", completed);
		// Restore resends the pending receipt, and with the completed answer back this second
		// endtrans call clears it.
		IAPManager.instance.Restore();
		Until(() => !IAPManager.instance.isActive);
		Assert.Equal(2, Sent("api_payments/iab_endtrans").Length);
		Assert.False(StoreStandIn.IsPending("coin_100"));

		Answer("api_payments/iab_endtrans", NOT_COMPLETED);
		Buy();
		Answer("api_payments/iab_endtrans", completed);
		// A reset followed by sign-in resends the pending receipt without a Restore call, which
		// takes the count from 3 to 4.
		Engine.Reset();
		SignIn();
		Assert.Equal(4, Sent("api_payments/iab_endtrans").Length);
		Assert.False(StoreStandIn.IsPending("coin_100"));

		Answer("api_payments/iab_endtrans", NOT_COMPLETED);
		Buy();
		// The PaymentReceiptClear page clears the pending receipt without another endtrans call,
		// so the count stays at 5.
		Page("{\"cmd\":\"scene\",\"scene\":\"shop\",\"url\":\"PaymentReceiptClear\"}");
		Assert.False(StoreStandIn.IsPending("coin_100"));
		Assert.Equal(5, Sent("api_payments/iab_endtrans").Length);
	}

	[Fact]
	public void StoreThatFailsToInitialiseRefusesPurchases()
	{
		StoreStandIn.available = false;
		SignIn();
		OpenShop();
		Click(ITEM);
		Until(() => Saw("dialog: 購入エラー / 購入処理中にエラーが発生しました Googleアカウントの設定"));
		Assert.Equal(Result.INIT_FAILED, IAPManager.instance.buyResult);

		StoreStandIn.available = true;
		Engine.Reset();
		// The store now initialises, but the product list is empty, so buying coin_100 still
		// fails.
		Answer("api_payments/product_list", "{\"_sys\":{\"result\":1},\"money\":300,\"products\":[]}");
		SignIn();
		Buy();
		Assert.Equal(Result.FAILURE, IAPManager.instance.buyResult);
	}
}
