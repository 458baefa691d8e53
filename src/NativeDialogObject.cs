/*
 * Shows Android toasts and one native Android dialog at a time from Unity through Java object
 * wrappers. ShowDialog creates a GameObject carrying this component, which builds the Java dialog
 * object, gives it the GameObject's name and sends it a '\b'-joined text for the dialog. The
 * native side reports the pressed button by calling CallFromNative with "0", "1" or "2". The index
 * can be polled through GetButton, and if a callback was given it receives the index before
 * EndDialog destroys the object.
 */
using UnityEngine;
using UnityEngine.Events;


public class NativeDialogObject : MonoBehaviour
{
	private AndroidJavaObject	m_nativeDialog;
	
	private static AndroidJavaObject mActivity = null;
	private static AndroidJavaObject mContext = null;
	
	public static void ShowToast(string message)
	{
		// The activity and its application context are looked up on the first call and cached in
		// statics for later calls.
		if(mActivity == null && mContext == null)
		{
			using(var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				mActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				mContext = mActivity.Call<AndroidJavaObject>("getApplicationContext");
			}
		}
		
		// The toast is built and shown inside a runnable posted with runOnUiThread, so that work
		// runs on the Android UI thread.
		mActivity.Call("runOnUiThread", new AndroidJavaRunnable(()=>
													{
														using (AndroidJavaClass Toast = new AndroidJavaClass ("android.widget.Toast")) 
														{
															(Toast.CallStatic<AndroidJavaObject>("makeText",mContext,message,Toast.GetStatic<int>("LENGTH_SHORT"))).Call("show");
														}
													}));
	}

	// ダイアログのシングルトン用オブジェクト
	private static GameObject	sm_nativeDialog;
	private static UnityAction<int> sm_pressCallback;

	// 押されたボタンの番号（未押下は -1）
	private int m_pressedButton = -1;
	
	public static void ShowDialog( string str_title, string str_message, string str_buttonOK, string str_buttonCancel, string str_buttonNeutral, UnityAction<int> _act = null) {
		// While a dialog exists, further calls do nothing and their callback is dropped.
		if(sm_nativeDialog == null)
		{
			sm_pressCallback = _act;
			sm_nativeDialog = new GameObject("NativeDialog");
			sm_nativeDialog.AddComponent<NativeDialogObject>();
			sm_nativeDialog.GetComponent<NativeDialogObject>().Init();
			sm_nativeDialog.GetComponent<NativeDialogObject>().Popup( str_title, str_message, str_buttonOK, str_buttonCancel, str_buttonNeutral );
		}
	}

	// 押されたボタンを返す
	public static int GetButton() {
			if (sm_nativeDialog != null) {
					return sm_nativeDialog.GetComponent<NativeDialogObject> ().GetPressedButton ();
			}
			// With no dialog this returns -1, the same value as "not pressed yet".
			return -1;
	}

	// ダイアログを終了させる
	public static void EndDialog() {
			if (sm_nativeDialog != null) {
					DestroyImmediate (sm_nativeDialog);
					sm_nativeDialog = null;
					sm_pressCallback = null;
			}
	}
	
	// 初期化
	public void Init()
	{
		m_nativeDialog = new AndroidJavaObject ("com.jinkyosha.nativedialog.NativeDialog");
		m_nativeDialog.Call( "Init", name );
	}

	// リソースの削除
	public void OnDestroy()
	{
		if (m_nativeDialog != null) 
		{
			m_nativeDialog.Dispose();
			m_nativeDialog = null;
		}
	}

	// ダイアログ表示
	public void Popup( string str_title, string str_message, string str_buttonPositive, string str_buttonNegative, string str_buttonNeutral )
	{
		// Empty or null negative and neutral texts are left out, so title "T", message "M", OK
		// "Y", negative "" and neutral "N" give "T\bM\bY\bN".
		string param = str_title + '\b' + str_message + '\b' + str_buttonPositive;
		if( !string.IsNullOrEmpty(str_buttonNegative) )
		{
			param = param + '\b' + str_buttonNegative;
		}
		if( !string.IsNullOrEmpty(str_buttonNeutral) )
		{
			param = param + '\b' + str_buttonNeutral;
		}
		m_nativeDialog.Call( "Popup", param );
	}

	// ダイアログボタンが押されたときのコールバック
	public void CallFromNative( string message )
	{
		// Any other message leaves m_pressedButton unchanged.
		if( message == "0") 
		{
			m_pressedButton = 0;
		}
		else if( message == "1") 
		{
			m_pressedButton = 1;
		}
		else if( message == "2") 
		{
			m_pressedButton = 2;
		}

		// Without a callback the dialog object stays alive until EndDialog is called, so the
		// pressed index stays readable through GetButton.
		if (m_pressedButton >= 0 && sm_pressCallback != null) {
				sm_pressCallback (m_pressedButton);
				EndDialog ();
		}
	}
	
	// 押されたボタンを返す
	public int GetPressedButton()
	{
			return m_pressedButton;
	}
}
