/*
 * Queues HTTP requests, sends them one per frame through Unity's WWW, and reports each result to a
 * callback. All queue, retry and timeout state is static and shared by the two scene instances,
 * but only the Api instance's Update drains the queue. A request runs Request, then CreateRequest,
 * then the ProcessRequest coroutine, then DisposeRequest. CreateRequest signs and encrypts the
 * parameters, and ProcessRequest waits on the WWW and validates JSON. DisposeRequest finishes the
 * request or, when the callback asks, sends it again. Update also watches reachability,
 * per-request timeouts and retry limits, and shows a native dialog when they are exceeded.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net.Cache;
using System.Net.Security;
using LitJson;

[ExecutionOrder (-99)]
public class NetworkRequest : MonoBehaviour
{
    public enum RESULT
    {
            JSON,
            HTML,
            IMAGE
    }

    public enum SCHEME
    {
            NONE,
            HTTP,
            HTTPS
    }

    public enum METHOD
    {
            POST,
            GET
    }

    public enum PICTURE_SIZE
    {
            LARGE,
            NORMAL
    }

    public delegate bool RequestCallback(bool _Success, RequestDesc _Desc, string _DebugString = "");

    public class RequestDesc
    {
        public WWW              m_WWW                = null;
        public WWWForm          m_Form               = null;
        public METHOD           m_Method             = METHOD.GET;
        public SCHEME           m_Scheme             = SCHEME.NONE;
        public RESULT           m_Result             = RESULT.JSON;
        public string           m_Url                = string.Empty;
        /// <summary>
        /// The URL last sent by a started coroutine. A GET retry reuses it as-is, keeping the same
        /// signature and IV.
        /// </summary>
        public string           m_RequestedUrl       = string.Empty;
        public bool             m_ValidateData       = false;
        public Dictionary<string, string> m_Params   = null;
        public RequestCallback  m_RequestCallback    = null;
        public object           m_UserData           = null;
        public string           m_ErrorMessage       = string.Empty;
        public JsonData         m_Response           = null;
        /// <summary>
        /// Set only when the request is removed from the active list. The timeout dialog checks it
        /// so it does not resend a finished request.
        /// </summary>
        public bool             m_Disposed           = false;
        public string           m_DebugString        = string.Empty;

        public ulong            m_UniqueId           = 0;
        /// <summary>
        /// Seconds this request's current WWW has been running, counted by Update and reset on
        /// every (re)send.
        /// </summary>
        public float            m_ElapsedTime        = 0.0f;
    }

    private const string        TAG                  = "NetworkRequest";
    private const string        TAGd                 = TAG + " - " ;
    public const float          TIMEOUT_SECONDS      = 20.0f;
    public const float          TIMEOUT_SECONDS_MAX  = 300.0f;

    /// <summary>
    /// Written by SetTimeoutSeconds and refreshed in Update from GetTimeoutSeconds. It becomes 300
    /// for good after the retry-limit dialog is closed.
    /// </summary>
    private static float        m_TimeoutSeconds        = TIMEOUT_SECONDS;
    private const int           RETRY_COUNT          = 3;
    private const float         RETRY_WAIT_SECONDS   = 3.0f;

    private static ulong        m_UniqueId           = 1;
    private static NetworkRequest m_InstanceApi      = null;
    private static NetworkRequest m_InstanceImage    = null;

    private static Queue<RequestDesc>    m_RequestDescs       = new Queue<RequestDesc>();
    private static System.Collections.IEnumerator m_ProcessCoroutine   = null;
    private static List<RequestDesc> m_ActiveRequestDescs = new List<RequestDesc> ();

    private static float              m_RetryWaitTime       = 0.0f;
    /// <summary>
    /// Shared by all requests. Every CreateRequest adds one, and it returns to 0 when any request
    /// finishes.
    /// </summary>
    private static int                m_RetryCount          = 0;
    /// <summary>
    /// Gives one frame of grace: the first unreachable frame only bumps this before the wait
    /// countdown starts.
    /// </summary>
    private static int                m_NetworkDisableCount = 0;
    private static bool               m_IsErrorDialog       = false;
    private static bool               m_DidTimeout          = false;

    private static bool               m_DebugDisableNetwork = false;
    private static bool               m_DebugTimeout        = false;
    private static bool               m_DebugWait           = false;
    private static bool               m_DebugError          = false;

    public static bool m_IsNetworkError = false;

    public static NetworkRequest Api
    {
        get
        {
            // GameObject.Find returns null when the object is missing, so GetComponent would throw
            // NullReferenceException here.
            if (m_InstanceApi == null)
            {
                m_InstanceApi = GameObject.Find ("System/NetworkObject_Api").GetComponent<NetworkRequest> ();
            }

            return m_InstanceApi;
        }
    }

    public static NetworkRequest Image
    {
        get
        {
            if (m_InstanceImage == null)
            {
                m_InstanceImage = GameObject.Find ("System/NetworkObject_Image").GetComponent<NetworkRequest> ();
            }
            
            return m_InstanceImage;
        }
    }

    void OnApplicationPause (bool _PauseStatus)
    {
        // Resets every active timer, so time spent paused or resuming does not trip a timeout.
        // OnApplicationPause runs for both pause and resume.
        for (int i = 0; i < m_ActiveRequestDescs.Count; i++) {
            RequestDesc desc = m_ActiveRequestDescs [i];
            desc.m_ElapsedTime = 0.0f;
        }
        
        m_RetryWaitTime       = RETRY_WAIT_SECONDS;
        m_NetworkDisableCount = 0;
    }

    void Awake ()
    {
        Util.Init ();
    }

    void Update ()
    {
        // Only the Api instance processes the shared queue, and nothing runs while an error dialog
        // is open.
        if (this != Api || m_IsErrorDialog) {
            return;
        }

        if (false == CanConnectNetwork ()) {
            if (m_NetworkDisableCount == 0) {
                m_NetworkDisableCount++;
                return;
            }

            if (m_RetryWaitTime <= 0.0f) {
                // While a web view object exists, the offline dialog is suppressed and the
                // 3-second wait restarts.
                if (GameObject.Find ("WebViewObject") != null) {
                    m_NetworkDisableCount = 0;
                    m_RetryWaitTime       = RETRY_WAIT_SECONDS;

                    return;
                }

                m_IsNetworkError
                    = true;
                m_IsErrorDialog = true;

                NativeDialogObject.ShowDialog (
                    "通信不調",
                    "しばらく経ってからお試し頂くか\nアプリを再起動してください。",
                    "OK", null, null, delegate(int no) {
                    m_IsNetworkError = false;

                    m_NetworkDisableCount = 0;
                    m_IsErrorDialog       = false;
                    m_RetryWaitTime       = RETRY_WAIT_SECONDS;


                });
            } else {
                m_RetryWaitTime -= Time.deltaTime;
            }

            return;
        }

        // CreateRequest dequeues a single entry, so three queued requests start over three
        // consecutive frames.
        if (0 < m_RequestDescs.Count) {
            m_TimeoutSeconds = GetTimeoutSeconds ();
            CreateRequest (false, false);
        }

        for (int i = 0; i < m_ActiveRequestDescs.Count; i++) {
            var _ActiveDesc = m_ActiveRequestDescs [i];

            _ActiveDesc.m_ElapsedTime += Time.deltaTime;
            // Random.Range with ints excludes 200, so each active request has a 1-in-200 chance
            // per frame of a forced timeout.
            if (m_DebugTimeout && UnityEngine.Random.Range (0, 200) < 1) {
                _ActiveDesc.m_ElapsedTime += GetTimeoutSeconds ();
            }

            if (m_TimeoutSeconds < _ActiveDesc.m_ElapsedTime) {
                // A timed-out request is resent up to three times. Because m_RetryCount is shared,
                // sends of other requests also count toward the limit.
                if (m_RetryCount < RETRY_COUNT) {
                    // Passing false starts no new coroutine: the running ProcessRequest reads
                    // m_WWW on each loop and picks up the replacement.
                    RecreateRequest (false, _ActiveDesc);
                } else if (!m_IsErrorDialog) {
                    m_IsErrorDialog = true;
                    NativeDialogObject.ShowDialog (
                        "通信エラー",
                        "しばらく経ってからお試し頂くか\nアプリを再起動してください。",
                        "OK", null, null, delegate(int no) {
                        if (!_ActiveDesc.m_Disposed) {
                            RecreateRequest (false, _ActiveDesc);
                        }

                        m_RetryCount    = 0;
                        m_IsErrorDialog = false;
                        m_RetryWaitTime = RETRY_WAIT_SECONDS;

                        // After the player closes the dialog, every later timeout uses the
                        // 300-second maximum, because m_DidTimeout makes GetTimeoutSeconds return
                        // it.
                        m_TimeoutSeconds = TIMEOUT_SECONDS_MAX;
                        m_DidTimeout     = true;
                    });
                }
            }
        }
    }

    public RequestDesc Request (
        SCHEME _Scheme, METHOD _Method, RESULT _Result,
        string _Url, Dictionary<string, string> _Params = null, bool _ValidateData = true,
        RequestCallback _RequestCallback = null, object _UserData = null, string _DebugString = "")
    {
        RequestDesc desc = new RequestDesc ();

        desc.m_Scheme          = _Scheme;
        desc.m_Method          = _Method;
        desc.m_Result          = _Result;
        desc.m_ValidateData    = _ValidateData;
        desc.m_Url             = _Url;
        desc.m_Params          = _Params;
        desc.m_RequestCallback = _RequestCallback;
        desc.m_UserData        = _UserData;
        desc.m_DebugString     = _DebugString;
        desc.m_Disposed        = false;

        // Post-increment: the first request gets id 1.
        desc.m_UniqueId        = m_UniqueId ++;
        desc.m_ElapsedTime     = 0.0f;
        
        // Nothing is sent here. Update starts the request on a later frame, and callers can wait
        // on the returned desc with WaitForFinish.
        m_RequestDescs.Enqueue (
            desc
        );

        return desc;
    }

    public void SetTimeoutSeconds (float _Time)
    {
        m_TimeoutSeconds = _Time;
    }

    public float GetTimeoutSeconds ()
    {
        if (m_DidTimeout) {
            return TIMEOUT_SECONDS_MAX;
        }

        return m_TimeoutSeconds;
    }

    public WaitForNetworkRequest WaitForFinish (RequestDesc _Desc)
    {
        return new WaitForNetworkRequest (_Desc);
    }

    private void CreateRequest (bool _ReplaceWWW, bool _WithCoroutine, RequestDesc _DescRetry = null)
    {
        // _ReplaceWWW is true when resending an active desc, false when taking a new one from the
        // queue.
        if (null == _DescRetry && 0 == m_RequestDescs.Count) {
            return;
        }

        RequestDesc desc = null;

        if (null == _DescRetry) {
            desc = m_RequestDescs.Dequeue ();
            m_ActiveRequestDescs.Add (desc);
        } else {
            desc = _DescRetry;
        }
        desc.m_ElapsedTime = 0.0f;

        string url = string.Empty;

        // SCHEME.NONE adds no prefix, so the URL starts with the host name.
        if (desc.m_Scheme == SCHEME.HTTP) {
            url = "http://";
        } else if (desc.m_Scheme == SCHEME.HTTPS) {
            url = "https://";
        }

        url = url + "api.game.example/" + desc.m_Url;

        // Parameters are added only on the first send. Dictionary.Add would throw
        // ArgumentException if uuid, token or ver were added again on a retry.
        if (_ReplaceWWW == false && desc.m_Result == RESULT.JSON) {
            AddParams (desc);
        }

        string queryString_str = ToQueryString (desc.m_Params);
        string method_str = (desc.m_Method == METHOD.POST) ? "POST" : "GET";
        string signature_str;
        string api_params
            = EncodeUrl (
                out signature_str,
                method_str,
                url,
                queryString_str
            );

        // The signature has the form "ivhex-md5". For example, a GET becomes
        // host/path?key=ivhex-md5&dat=encrypted.
        url = url + "?key=" + signature_str;

        if (desc.m_Method == METHOD.POST) {
            desc.m_Form = new WWWForm ();
            desc.m_Form.AddField ("dat", api_params);
        } else {
            url = url + "&dat=" + api_params;
        }

        // A GET retry discards the freshly signed URL and reuses the one already sent. A POST
        // retry gets a new form with a new IV.
        if (_ReplaceWWW == true && desc.m_Method == METHOD.GET) {
            url = desc.m_RequestedUrl;
        }
        
        // The old WWW is disposed before it is replaced, so a timed-out download is abandoned.
        if (null != desc.m_WWW) {
            desc.m_WWW.Dispose ();
        }

        if (desc.m_Method == METHOD.POST) {
            desc.m_WWW = new WWW (url, desc.m_Form);
        } else {
            desc.m_WWW = new WWW (url);
        }

        // A coroutine is started only for a first send or a callback-requested retry, where the
        // previous coroutine has already ended. Timeout retries reuse the running one.
        if (_ReplaceWWW == false || _WithCoroutine == true) {
            desc.m_RequestedUrl = url;
            ProcessCoroutine (ProcessRequest (desc));
        }
        
        m_RetryCount ++;
    }

    private void RecreateRequest (bool _WithCoroutine, RequestDesc _Desc)
    {
        _Desc.m_ElapsedTime = 0.0f;
        CreateRequest (true, _WithCoroutine, _Desc);
    }

    private System.Collections.IEnumerator ProcessRequest (RequestDesc _Desc)
    {
        float _ElapsedTime = Time.time;
        // The loop re-reads m_WWW each frame, so a WWW swapped in by a timeout retry is awaited
        // too. A null m_WWW ends the wait.
        while ((null != _Desc.m_WWW) && (false == _Desc.m_WWW.isDone)) {
            yield return null;
        }

        if (m_DebugWait) {
            yield return new WaitForSeconds (UnityEngine.Random.Range (0.0f, 1.0f));
        }

        _ElapsedTime = Time.time - _ElapsedTime;

        if (null == _Desc.m_WWW) {
            yield break;
        }

        string _DebugString = string.Empty;
        if (m_DebugError
            && UnityEngine.Random.Range (0, 100) < 20) {
            _DebugString = "{\"status\": \"error\",\"response_code\": -999,\"error_title\": \"\\u30c7\\u30fc\\u30bf\\u304c\\u53d6\\u5f97\\u3067\\u304d\\u307e\\u305b\\u3093\\u3067\\u3057\\u305f\",\"error_message\": \"\\u3057\\u3070\\u3089\\u304f\\u3057\\u305f\\u5f8c\\u518d\\u5ea6\\u304a\\u8a66\\u3057\\u304f\\u3060\\u3055\\u3044\"}";
        }

        // Transport errors and JSON validation failures take the same route: the callback decides
        // whether to finish or retry.
        if (_Desc.m_WWW.error != null || _DebugString != string.Empty) {
            DebugLog (_Desc, "ERROR", _ElapsedTime);
            bool _PopFlag = true;

            if (null != _Desc.m_RequestCallback) {
                _PopFlag = _Desc.m_RequestCallback (false, _Desc, _DebugString);
            }

            DisposeRequest (_Desc, true, _PopFlag);
            yield break;
        }
        
        if (_Desc.m_Result == RESULT.JSON && ValidateApiResult(ref _Desc) == false) {
            DebugLog (_Desc, "ERROR2", _ElapsedTime);
            bool _PopFlag = true;

            if (null != _Desc.m_RequestCallback) {
                _PopFlag = _Desc.m_RequestCallback (false, _Desc);
            }
            
            DisposeRequest (_Desc, true, _PopFlag);
            yield break;
        }
        
        DebugLog(_Desc, "SUCCESS", _ElapsedTime);
        if (_Desc.m_RequestCallback != null) {
            _Desc.m_RequestCallback (true, _Desc);
        }
        
        DisposeRequest (_Desc, true, true);
        yield break;
    }

    private void DisposeRequest (RequestDesc _Desc, bool _DisposedFlag, bool _PopFlag)
    {
        if (_DisposedFlag && _PopFlag) {
            _Desc.m_Disposed = true;
        }

        _Desc.m_WWW.Dispose ();
        _Desc.m_WWW  = null;
        _Desc.m_Form = null;

        if (_PopFlag == true) {
            m_ActiveRequestDescs.Remove (_Desc);
            InvalidCoroutine (!_DisposedFlag);

            m_RetryCount = 0;
        } else {
            RecreateRequest (true, _Desc);
        }
    }

    private Coroutine ProcessCoroutine (System.Collections.IEnumerator _Coroutine)
    {
        m_ProcessCoroutine = _Coroutine;
        return StartCoroutine(m_ProcessCoroutine);
    }

    private void InvalidCoroutine (bool _Force)
    {
        m_RetryCount     = 0;
        m_ProcessCoroutine  = null;
    }

    public bool IsProcessing ()
    {
        return (null != m_ProcessCoroutine);
    }

    public bool CanConnectNetwork ()
    {
        if (true == m_DebugDisableNetwork) {
            return false;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            return false;
        }

        return true;
    }

    public int GetRequestCount ()
    {
        return m_RequestDescs.Count;
    }

    /// <summary>
    /// Accepts text that starts with '{', or HTML-prefixed text with JSON after the markup. The
    /// parsed result goes to m_Response. An empty body or a parse failure returns false without
    /// setting m_ErrorMessage.
    /// </summary>
    private bool ValidateApiResult (ref RequestDesc _Desc)
    {
        string text = _Desc.m_WWW.text;
 
        if (string.IsNullOrEmpty (text)) {
            return false;
        }

        if (0 < text.Length) {
            if (text [0] == '<') {
                // Adding 7 skips the length of "</html>". A match at index 0 is ignored because of
                // the 0 < offset test.
                int offset = text.IndexOf ("</html>");
                if (0 < offset) {
                    text = text.Substring(offset + 7);
                }

                // Adding 6 skips "</pre>" but keeps the '{'. For example,
                // "<pre>dbg</pre>{\"a\":1}" matches at 8 and leaves "{\"a\":1}".
                offset = text.IndexOf ("</pre>{");
                if (0 < offset) {
                    text = text.Substring(offset + 6);
                }
            } else if (text[0] != '{') {
                _Desc.m_ErrorMessage = "ValidateError: no json";
                return false;
            }
        }

        try {
            _Desc.m_Response = JsonMapper.ToObject (text);
        } catch (JsonException) {
            return false;
        }

        return true;
    }

    private void DebugLog (RequestDesc _Desc, string _Result, float _ElapsedTime)
    {
    }

    private void AddParams (RequestDesc _Desc)
    {
        if (null == _Desc.m_Params) {
            _Desc.m_Params = new Dictionary<string, string> ();
        }

        string uuid = UserManager.getUUID ("RELEASE");
        // uuid and token are sent only when non-empty. ver is always sent, as "platform-version".
        if (!uuid.IsNullOrEmpty ()) {
            _Desc.m_Params.Add ("uuid", uuid);
        }

        string token = Config.WebView.token;
        if (!token.IsNullOrEmpty ()) {
            _Desc.m_Params.Add ("token", token);
        }

        _Desc.m_Params.Add ("ver",   Util.GetPlatformName() + "-" + Util.getVersionName());
    }

    /// <summary>
    /// Maps the Base64 characters '+', '/' and '=' to '-', '_' and '.' so they can go into a URL or
    /// form. For example, "ab+/==" becomes "ab-_..".
    /// </summary>
    private static string SafeBase64String(string unsafeBase64String)
    {
        return
            unsafeBase64String
                .Replace('+', '-')
                .Replace('/', '_')
                .Replace('=', '.');
    }

    /// <summary>
    /// A null dictionary gives an empty string. Otherwise keys and values are percent-escaped and
    /// joined with '&amp;', in dictionary enumeration order. For example, {a:"1 2"} gives
    /// "a=1%202".
    /// </summary>
    private string ToQueryString (Dictionary<string, string> parameters)
    {
        return parameters == null
            ? string.Empty
            : string.Join("&", Array.ConvertAll(parameters.Keys.ToArray(), key =>
                string.Format("{0}={1}",
                              Uri.EscapeDataString(key),
                              Uri.EscapeDataString(parameters[key]))));
    }

    private static string EncodeUrl (out string apiSignature, string method, string apiUrl, string queryString) {
        // The digest covers the method, the full URL and the query string, so the same parameters
        // sent to another path or with another method digest differently.
        string md5 = Util.md5 (method + apiUrl + queryString);
        
        BlowFishCS.BlowFish blowFish = new BlowFishCS.BlowFish ("YOUR_BLOWFISH_KEY");
        // A new IV for every call means the encrypted parameter differs even for identical input.
        // The IV's hex form is returned as part of the signature.
        blowFish.SetRandomIV ();
        string hex = blowFish.GetHexIV ();
        
        // The plaintext is the digest followed by the query string. The result is CBC-encrypted,
        // Base64-encoded and made URL-safe.
        string apiKey        = md5 + queryString;
        byte[] apiKey_bytes  = System.Text.Encoding.UTF8.GetBytes (apiKey);
        
        byte[] enc_bytes     = blowFish.Encrypt_CBC (apiKey_bytes);
        string base64String = Convert.ToBase64String (enc_bytes);
        
        string apiParam      = SafeBase64String (base64String);
        apiSignature         = hex + "-" + md5;
        
        return apiParam;
    }
}
