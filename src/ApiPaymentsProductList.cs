/*
 * Fetches the purchasable product list with a parameterless GET request. On the first read of res,
 * it parses that list into a Response and also writes the member's money and the terms URL into
 * global state. Products are kept only when the error code is API_OK and the whole list parses.
 * Otherwise isError is set, hasErrorNo tells a server error code apart from a parse failure, and
 * the list is emptied. The parsed Response is cached until Dispose drops it.
 */
using System.Collections.Generic;
using System;
using LitJson;

public class ApiPaymentsProductList : ApiConnection
{
	private const string API = "api_payments/product_list";

	public ApiPaymentsProductList(string debugString = "api_payments/product_list")
	{
		Dictionary<string, string> param = new Dictionary<string, string>();
		ApiRequest(API, "GET", param, debugString, ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU);
	}

	private Response mRes;
	private void Convert()
	{
		mRes = new Response();
		// products is never null, so callers can read Count even after a failure.
		mRes.products = new List<Product>();
		
		if (GetErrorCode() == (int)RESULT.API_OK) {
			try {
				// Money and lawUrl are written before the products loop, so a parse failure inside
				// that loop still leaves both of them updated.
				JsonData json = GetJsonData();

				// 会員データ
				UserManager.money = json.GetInt("money");

				// 利用規約URL
				Config.WebView.lawUrl = json.GetString("low_url", string.Empty);

				// 正常時のみ
				JsonData products = json["products"];
				{
					int total = products.Count;
					for (int i = 0; i < total; i++) {
						Product product = new Product();
						JsonData item = products[i];
						product.productId = item.GetString("product_id");
						product.name = item.GetString("name");
						product.coin = item.GetInt("coin_num");
						product.price = item.GetInt("price");
						product.amount = item.GetInt("amount");
						mRes.products.Add(product);
					}
				}

				mRes.isError = false;
			}
			catch (Exception e) {
				// 解析失敗時
				mRes.isError = true;
				mRes.hasErrorNo = false;
				// Entries parsed before the exception are dropped, so the list is all or nothing.
				mRes.products.Clear();
			}
		}
		else {
			mRes.isError = true;
			mRes.hasErrorNo = true;
			mRes.products.Clear();
		}
	}

	public Response res
	{
		get
		{
			// Convert runs only on the first read, and later reads return the same Response
			// object.
			if (!cache) {
				Convert();
				cache = true;
			}
			return mRes;
		}
	}

	public override void Dispose()
	{
		base.Dispose();
		mRes = null;
	}


	// ------------------------------------------------------------
	// 応答クラス
	public class Response {
		public bool isError;
		public bool hasErrorNo;
		public List<Product> products;
	}

	// ------------------------------------------------------------
	// 商品クラス
	public class Product {
		public string productId;
		public string name;
		public int coin;
		public int price;
		public int amount;
	}
}
