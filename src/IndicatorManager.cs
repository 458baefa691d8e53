/*
 * Shows a blocking mask with an animated loading icon through the static isDisp property. Setting
 * it starts or stops a coroutine that steps through sprLoadIcon every 0.1 seconds and toggles the
 * mask object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>インジゲータ全体管理</summary>
public class IndicatorManager : SingletonMonoBehaviour<IndicatorManager> {
	// ------------------------------------------------------------
	// 定数
	// ------------------------------------------------------------
	private const string TAG = "IndicatorManager";
	private const string TAGd = "IndicatorManager - ";

	// ------------------------------------------------------------
	// インスペクタ変数
	// ------------------------------------------------------------
	[SerializeField] GameObject maskObj;
	[SerializeField] Image imgLoadIcon;
	[SerializeField] Sprite[] sprLoadIcon;

	// ------------------------------------------------------------
	// 変数
	// ------------------------------------------------------------
	private Coroutine coUpdateLoadIcon;
	private int loadIconStep;

	/// <summary>インジゲータ表示中かどうか</summary>
	public static bool isDisp {
		// Reads false when no instance exists, and the setter then does nothing.
		get { return instance != null ? instance.maskObj.activeSelf : false; }
		set {
			if (instance != null) {
				instance.SetJobLoadIcon(value);
				instance.maskObj.SetActive(value);
			}
		}
	}

	// ------------------------------------------------------------
	// 初期化
	// ------------------------------------------------------------
	private void Awake() {
		instance = this;
		isSystem = true;
		maskObj.SetActive(false);
	}
	/// <summary>ローディングアイコンの管理</summary>
	private void SetJobLoadIcon(bool value) {
		// 停止チェック
		if (coUpdateLoadIcon != null) {
			StopCoroutine(this.coUpdateLoadIcon);
			coUpdateLoadIcon = null;
		}

		// 開始チェック
		if (value) {
			this.coUpdateLoadIcon = StartCoroutine(updateLoadIcon());
		}
	}
	/// <summary>ローディングアイコンの更新</summary>
	private IEnumerator updateLoadIcon() {
		// sprLoadIcon needs at least one sprite, since its length is the divisor; loadIconStep is
		// kept between shows, so with 8 sprites step 7 wraps to 0 and a later show resumes from
		// the last frame.
		int max = this.sprLoadIcon.Length;
		while (true) {
			this.loadIconStep = (this.loadIconStep + 1) % max;
			this.imgLoadIcon.sprite = this.sprLoadIcon[this.loadIconStep];
			yield return new WaitForSeconds(0.1f);
		}
	}
}
