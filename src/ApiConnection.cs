/*
 * Sends one HTTP request through NetworkRequest and exposes the outcome as a yieldable
 * CustomYieldInstruction. The argument constructor calls ApiRequest, which resets the error state,
 * maps the method string to scheme, verb and result type, registers RequestCallback and stores the
 * returned waiter in con. RequestCallback stores the HTML text, image bytes or JSON body, turns
 * any failure or non-OK server result into an error code, title and message, and then acts on the
 * retry mode chosen for the request. keepWaiting polls con, and the getters return whatever
 * RequestCallback last stored.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

/// <summary>
/// Apiリクエスト送信クラス.
/// </summary>
public class ApiConnection: CustomYieldInstruction, IDisposable
{
	private const string TAG = "ApiConnection";
	/// <summary>
	/// Prefix for the response log text built in the JSON branch of RequestCallback.
	/// </summary>
	private const string TAGd = TAG + " - ";


	//==============================================
	// クラス定義.
	//==============================================
	/// <summary>
	/// 割り込み種別.
	/// </summary>
	public enum INTERRUPT {
		MAINTENANCE = 0,	///< メンテナンス.
		VERSIONUP   = 1,	///< バージョンアップ.
		NEWASSET    = 2,	///< 新規アセット.
	}

	/// <summary>
	/// 返り値.
	/// </summary>
	public enum RESULT {
		/// <summary>
		/// RequestCallback accepts only a server result of 1 as success; every other code,
		/// including a missing result read as 0, takes the error path.
		/// </summary>
		API_OK                   =  1,	///< 正常.
		API_ERR                  =  0,	///< その他エラー.

		API_ERR_SIGNATURE        = -1,	///< データ署名エラー.
		API_ERR_HEADER_IV        = -2,	///< ヘッダIVエラー.
		API_ERR_HEADER_MD5       = -3,	///< ヘッダMD5エラー.
		API_ERR_HTTP_QUERY       = -4,	///< HTTPクエリエラー.
		API_ERR_HTTP_METHOD      = -5,	///< HTTPメソッドエラー.
		API_ERR_BF_INITIALIZE    = -6,	///< Blowfish初期化エラー.
		API_ERR_BF_B64U_DECODE   = -7,	///< Blowfish BASE64UデコードLBエラー.
		API_ERR_BF_DECRYPT       = -8,	///< Blowfish復号エラー.
		API_ERR_DAT_MD5          = -9,	///< データMD5エラー.
		API_ERR_CHECK_STR_MD5    =-10,	///< チェック用文字列MD5エラー.
		
		API_ERR_UUID             =-51,	///< UUIDエラー.
		API_ERR_TOKEN            =-52,	///< トークンエラー.
	};

	/// <summary>
	/// リトライタイミングモード.
	/// </summary>
	public enum RETRY_MODE {
		NO_RETRY_AND_GOTO_TOP   = 0,	///< リトライなし、話しかけデータは無視、トップボタンなしの解除ダイアログ表示.
		NO_RETRY_AND_THRU       = 1,	///< リトライなし、話しかけデータも返す.
		RETRY                   = 2,	///< リトライしない場合はエラーダイアログ表示.
		NO_RETRY_AND_SHOW_DIALOG = 3,	///< リトライなし、dat_responseが正常値で折り返されている(DLV異常検知など)の場合、エラーダイアログ表示.
	}

	/// <summary>
	/// 生成.
	/// </summary>
	public ApiConnection() : base() {}

	/// <summary>
	/// 生成＆リクエスト.
	/// </summary>
	/// <param name="_Api">Api.</param>
	/// <param name="_Method">Method."POST", "PURE", その他はGET.</param>
	/// <param name="_Params">Get params.</param>
	/// <param name="_DebugString">Debug string.</param>
	public ApiConnection(string _Api, string _Method, Dictionary<string, string> _Params = null, string _DebugString = "", RETRY_MODE _ForceRetry = RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG) : base() 
	{
		// The request starts during construction, so the object can be yielded right away; the
		// default retry mode shows a dialog on failure.
		ApiRequest(_Api, _Method, _Params, _DebugString, _ForceRetry, true);
	}
	//----------------------------------------------

	public static event Action<string, string> m_callbackInterrupt;

	//==============================================
	// Request.
	//==============================================
	/// <summary>
	/// リクエスト生成.
	/// </summary>
	/// <param name="_Api">Api.</param>
	/// <param name="_Method">Method."POST", "PURE", その他はGET.</param>
	/// <param name="_Params">Get params.</param>
	/// <param name="_DebugString">Debug string.</param>
	protected void ApiRequest(string _Api, string _Method, Dictionary<string, string> _Params = null, string _DebugString = "", RETRY_MODE _ForceRetry = RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, bool _isDirectApiCall = false) 
	{
		// Clearing every result first means a repeated ApiRequest call on the same instance starts
		// with no earlier error visible to keepWaiting or the getters.
		m_IsError      = false;
		m_ErrorCode    = 0;
		m_ErrorTitle   = string.Empty;
		m_ErrorMessage = string.Empty;
		m_DebugString  = _DebugString;
		conRetry       = _ForceRetry;

		NetworkRequest.SCHEME scheme = NetworkRequest.SCHEME.HTTPS;
		NetworkRequest.METHOD method = NetworkRequest.METHOD.GET;
		NetworkRequest.RESULT result = NetworkRequest.RESULT.JSON;
		string url = _Api;

		// Only the exact strings "POST" and "PURE" change the defaults; any other value, including
		// null or lowercase "post", sends an HTTPS GET expecting JSON.
		if(_Method == "POST") {
			method = NetworkRequest.METHOD.POST;
		}
		// PURE keeps GET but drops the scheme and expects HTML, so RequestCallback fills
		// m_HtmlString instead of m_JsonData.
		if(_Method == "PURE") {
			scheme = NetworkRequest.SCHEME.NONE;
			result = NetworkRequest.RESULT.HTML;
		}

		// RequestCallback is handed over as the completion handler; the waiter kept in con is what
		// keepWaiting polls.
		var requestInfo = NetworkRequest.Api.Request(scheme, method, result, url, _Params, false, RequestCallback, null, _DebugString);
		// 非同期通信の終了を待つ
		con = NetworkRequest.Api.WaitForFinish(requestInfo);
    }
	//----------------------------------------------

	/// <summary>
	/// リクエストコールバック.
	/// </summary>
	/// <param name="_Success">If set to <c>true</c> success.</param>
	/// <param name="_Desc">Desc.</param>
	/// <param name="_DebugString">Debug string.</param>
	private bool RequestCallback(bool _Success, NetworkRequest.RequestDesc _Desc, string _DebugString) 
	{
		// 強制エラー
		if( m_DebugError && 
		    UnityEngine.Random.Range(0, 100) < 20 ) 
		{
			// Range(0, 100) yields 0 to 99, so the values 0 to 19 turn 20 of every 100 successful
			// calls into failures, but only while m_DebugError is set.
			_Success = false;
		}

		if (_Success == true) 
		{
			// Any result type other than HTML, IMAGE or JSON falls through to the error path even
			// when the transport succeeded.
			switch (_Desc.m_Result) 
			{
			default:
				break;
				
			case NetworkRequest.RESULT.HTML:
				m_HtmlString = _Desc.m_WWW.text;
				return true;
				
			case NetworkRequest.RESULT.IMAGE:
				m_ImageBytes = _Desc.m_WWW.bytes;
				return true;
				
			case NetworkRequest.RESULT.JSON:
				// A null response or a JSON body without a top-level _sys object is treated as a
				// failure.
				if (_Desc.m_Response != null && _Desc.m_Response.Contains("_sys")) 
				{
					// 通常データ.
					{
						StringBufferTemporary.Sbt text = StringBufferTemporary.Sbt.large + 
						       TAGd + _Desc.m_DebugString + " Response: " + 
						       ((_Desc.m_WWW != null) ? _Desc.m_WWW.text : string.Empty);
						const int limit = 10000;	// 出力上限
						var len = text.Length;
						if (limit < len)
						{
							text.Remove(limit, len - limit);
						}
					}

					m_JsonData           = _Desc.m_Response;
					JsonData _sys        = m_JsonData["_sys"];
                    // GetInt returns 0 when result is missing and int.MaxValue when it cannot be
                    // parsed, so both count as non-OK codes.
                    m_ErrorCode          = _sys.GetInt("result");
					m_ErrorTitle         = string.Empty;
					m_ErrorMessage       = _sys.GetString("error", string.Empty, string.Empty);

					// The interrupt callback fires before the result check, so subscribers hear
					// about an interrupt even on an error response; it is skipped when category is
					// empty or nobody subscribed.
					if(_sys.Contains ("interrupt") == true) 
					{
						// category, url.
						var interrupt = _sys ["interrupt"];
						var category  = interrupt.GetString("category", string.Empty, string.Empty);
						var url       = interrupt.GetString("url", string.Empty, string.Empty);
						
						if (string.IsNullOrEmpty (category) == false && m_callbackInterrupt != null) 
						{
							m_callbackInterrupt (category, url);
						}
					}
					// Returning here leaves m_IsError false; any other result keeps the code and
					// message just read and continues into the error block.
					if(_sys.GetInt("result") == (int)RESULT.API_OK) 
					{
						return true;	// OK.
					}
				}
				break;
			}
		}
		
		// ダメならエラー.
		{
			// The fallback text is the debug string followed by the raw response body.
			StringBufferTemporary.Sbt text = StringBufferTemporary.Sbt.large + 
			       _DebugString + 
			       ((_Desc.m_WWW != null) ? _Desc.m_WWW.text : string.Empty);

			// Only JSON responses whose fallback text is under 10000 characters are parsed for
			// _sys; longer or non-JSON ones go to the general error with code 0.
			if( _Desc.m_Result == NetworkRequest.RESULT.JSON && 
			    text.Length < 10000) 
			{
				try 
				{
					// BadJsonErr.
					JsonData response    = _Desc.m_Response;
					// If reading _sys throws, the exception is swallowed and m_IsError stays
					// false, so the general branch below takes over.
					JsonData _sys        = response["_sys"];
					m_ErrorCode          = _sys.GetInt("result");
					m_ErrorTitle         = "通信エラーが発生しました";
					// GetString returns the fallback text when the error key is missing. Example:
					// _sys {result: -52} without error gives code -52 and the debug string plus
					// body as the message.
					m_ErrorMessage       = _sys.GetString("error", (string)text, (string)text);
					m_IsError            = true;
				} 
				catch(Exception) 
				{
				}
			}

			// When the text tells that the host could not be resolved, emptying it makes the general
			// branch show the fixed retry message instead of the raw text.
			if(((string)text).IndexOf("UnknownHostException") >= 0) 
			{
				text.Length = 0;
			}

			if(m_IsError == false) 
			{
				// GeneralErr.
				m_ErrorCode    = 0; 
				m_ErrorTitle   = "通信エラーが発生しました";
				// After an unknown-host failure the text has been emptied, so this fixed
				// wait-or-restart message is shown.
				m_ErrorMessage = text.IsNullOrEmpty() ? 
					"しばらく経ってからお試し頂くか\nアプリを再起動してください。" : (string)text;
				m_IsError      = true;
			}
		}
		
		// Reached only on failure; the two dialog modes show the same dialog with the code
		// appended, for example "[エラーコード:-52]", and return true.
		if( conRetry == RETRY_MODE.NO_RETRY_AND_GOTO_TOP) 
		{
			NativeDialogObject.ShowDialog(m_ErrorTitle, m_ErrorMessage + "\n[エラーコード:" + m_ErrorCode + "]", "OK", null, null, (int no)=>
			{
				// 解除ダイアログ
				return;
			});
			
			return true;
		}
		if( conRetry == RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG ) 
		{
			NativeDialogObject.ShowDialog(m_ErrorTitle, m_ErrorMessage + "\n[エラーコード:" + m_ErrorCode + "]", "OK", null, null, (int no)=>
			{
				return;
			});
			
			return true;
		}
		if( conRetry == RETRY_MODE.NO_RETRY_AND_THRU ) 
		{
			return true;
		}

		// RETRY is the only mode that reaches here and the only failure that returns false; no
		// dialog is shown for it in this method.
		return false;
    }
	//----------------------------------------------

	/// <summary>
	/// Jsonデータの取得.
	/// </summary>
	/// <returns>The data.</returns>
	public JsonData GetJsonData() 
	{
		return m_JsonData;
	}
	//----------------------------------------------

	/// <summary>
	/// Htmlテキストの取得.
	/// </summary>
	/// <returns>The html text.</returns>
	protected string GetHtmlString() 
	{
		return m_HtmlString;
	}
	//----------------------------------------------

	/// <summary>
	/// 画像情報(JPG/PNG)の取得.
	/// </summary>
	public byte[] GetImageBytes() 
	{
		return m_ImageBytes;
	}
	//----------------------------------------------

	/// <summary>
	/// エラー判定.
	/// </summary>
	/// <returns>The error.</returns>
	public bool IsError() 
	{
		return m_IsError;
	}
	//----------------------------------------------

	/// <summary>
	/// エラーコードの取得.
	/// </summary>
	/// <returns>The error code.</returns>
	public int GetErrorCode() 
	{
		return m_ErrorCode;
	}
	//----------------------------------------------

	/// <summary>
	/// エラータイトルの取得.
	/// </summary>
	/// <returns>The error title.</returns>
	public string GetErrorTitle() 
	{
		return m_ErrorTitle;
	}
	//----------------------------------------------
	
	/// <summary>
	/// エラーメッセージの取得.
	/// </summary>
	/// <returns>The error message.</returns>
	public string GetErrorMessage() 
	{
		return m_ErrorMessage;
	}
	//----------------------------------------------
	
	/// <summary>
	/// デバッグメッセージの取得.
	/// </summary>
	/// <returns>The debug message.</returns>
	public string GetDebugString() 
	{
		return m_DebugString;
	}
	//----------------------------------------------
	
	public override bool keepWaiting {
		get {
			// When the request is done and isErrorWait is set, waiting continues for as long as
			// m_IsError is true, which only ApiRequest resets.
			bool ret = con.keepWaiting;
			if (ret == false && isErrorWait)
			{
				ret = IsError();
			}
			return ret;
		}
	}
	
	/// <summary>
	/// 解放.
	/// </summary>
	public virtual void Dispose() 
	{
		// Releases only the waiter reference; the stored results stay readable through the
		// getters.
		if (con != null)
		{
			con = null;
		}
	}

	protected WaitForNetworkRequest con;
	private string                conMethod;
	private string                conDebug;
	private RETRY_MODE            conRetry;
	protected bool		  cache;

	/// <summary>
	/// Read only by keepWaiting; when true, an errored request keeps the coroutine suspended.
	/// </summary>
	public	bool				isErrorWait;

	/// <summary>
	/// Set whenever a JSON response contains _sys, even when its result is an error.
	/// </summary>
	private JsonData              m_JsonData;
	private string                m_HtmlString    = string.Empty;
	private byte[]                m_ImageBytes;
	private bool                  m_IsError       = false;
	private int                   m_ErrorCode     = 0;
	private string                m_ErrorTitle    = string.Empty;
	private string                m_ErrorMessage  = string.Empty;
	private string                m_DebugString   = string.Empty;
	/// <summary>
	/// Never set in this class; when true it makes RequestCallback fail about one request in five.
	/// </summary>
	private bool                  m_DebugError    = false;
}
