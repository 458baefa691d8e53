/*
 * Reports a finished in-app purchase to the server by POSTing the product id, purchase data and
 * optional signature, and reads back whether the server completed it. On success it also writes
 * the returned money into UserManager; res caches the parsed Response after the first read.
 */
using System.Collections.Generic;
using System;
using LitJson;

public class ApiPaymentsEndtrans : ApiConnection
{
	private const string API = "api_payments/iab_endtrans";
	private const string DATA_NAME = "purchase_data";

	public ApiPaymentsEndtrans(string product, string purchase, string signature, string debugString = "api_payments/iab_endtrans")
	{
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("product_id", product);
		param.Add(DATA_NAME, purchase);
		// A null or empty signature is left out of the request instead of being sent as an empty
		// field.
		if (!signature.IsNullOrEmpty()) {
			param.Add("signature", signature);
		}

		ApiRequest(API, "POST", param, debugString, ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU);
	}

	private Response mRes;
	private void Convert() {
		mRes = new Response();
		
		if (GetErrorCode() == (int)RESULT.API_OK) {
			try {
				JsonData json = GetJsonData();

				// 会員データ
				UserManager.money = json.GetInt("money");
				// money is assigned before completed is read, so if a later field throws,
				// UserManager.money already holds the new value while isError reports failure.
				mRes.isCompleted = json.GetBoolean("completed");
				mRes.productId = json.GetString("product_id");
				mRes.transactionId = json.GetString("transaction_id");

				// hasErrorNo stays at its default false on success.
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

	public Response res
	{
		get
		{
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
		public bool isCompleted;
		public string productId;
		public string transactionId;
	}
}
