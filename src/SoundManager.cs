/*
 * Plays one background track at a time through a single AudioSource added in Awake. playBgm
 * resolves a BGM value, or its name, to a tblBgm entry, loads the clip from Resources under
 * "Sound/" and plays it. STOP or stopBgm silences the source and releases its clip. playBgmNo
 * records the requested track even when the BGM setting in UserManager is off. A repeated request
 * for the same track is skipped unless isSameCheckThrough is set.
 */
using UnityEngine;

public class SoundManager : SingletonMonoBehaviour<SoundManager> {
	// =============================================================================
	// プロトタイプ
	// =============================================================================
	public enum BGM {
		STOP = 0,
		TITLE,
		COMMON,
		TEAMWORK,
	}

	public struct BGMDATA {
		public string		main;
		public bool			isLoop;
	}

	// =============================================================================
	// 定数
	// =============================================================================
	/// <summary>ログ用タグ</summary>
	private const string TAG = "SoundManager";
	/// <summary>ログ用のタグ※</summary>
	private const string TAGd = "SoundManager - ";

	// =============================================================================
	// 変数
	// =============================================================================
	private BGM playBgmNo;

	// サウンド制御用
	private AudioSource					bgmMain;
	/// <summary>
	/// Indexed by (int)BGM, so entries must stay in enum order. Index 0 is the empty STOP slot and
	/// is never played.
	/// </summary>
	private BGMDATA[]					tblBgm = new BGMDATA[]{
		new BGMDATA(){
		},
		new BGMDATA(){
			main = "bgm_title",
			isLoop = true,
		},
		new BGMDATA(){
			main = "bgm_common",
			isLoop = true,
		},
		new BGMDATA(){
			main = "bgm_teamwork",
			isLoop = true,
		},
	};

	// =============================================================================
	// 通常メソッド
	// =============================================================================
	void Awake() {
		instance = this;
		isSystem = true;

		this.playBgmNo = BGM.STOP;

		// The source is added to this GameObject and removed again in OnDestroy.
		this.bgmMain = gameObject.AddComponent<AudioSource>();
	}

	void OnDestroy() {
		// Stopping first releases the clip and resets playBgmNo before the source itself is
		// destroyed.
		stopBgm();
		if (this.bgmMain) {
			Destroy(this.bgmMain);
			this.bgmMain = null;
		}
		base.OnDestroy();
	}

	// =============================================================================
	// BGM管理
	// =============================================================================
	/// <summary>BGM再生</summary>
	public void playBgm(string bgmName, bool isSameCheckThrough = false) {
		// 文字列から指定されたenumの値に紐づけられた文字列を取得できれば再生
		if (bgmName.Contains<BGM>()) {
			var bgmNo = bgmName.ParseKey<BGM>();
			playBgm(bgmNo, isSameCheckThrough);
		}
	}
	/// <summary>BGM再生※</summary>
	public void playBgm(BGM bgmNo, bool isSameCheckThrough = false) {
		// BGMをとめる
		if (bgmNo == BGM.STOP) {
			stopBgm();
			return;
		}

		// 重複チェック処理がオフかつ、すでに同じBGMが再生されている場合は何もしない
		if (!isSameCheckThrough && this.playBgmNo == bgmNo) {
			// playBgmNo is set even when BGM is disabled. So after playBgm(TITLE) with BGM off, a
			// later playBgm(TITLE) returns here unless isSameCheckThrough is true.
			return;
		}

		// 再生中のBGMを設定
		this.playBgmNo = bgmNo;

		// BGMの有効状態をチェック
		if (!UserManager.isEnableBGM) {
			return;
		}

		int no = (int)bgmNo;
		{
			this.stopBgm(ref this.bgmMain);
			// The enum value indexes tblBgm. For example, COMMON is 2, which gives "bgm_common",
			// loaded from "Sound/bgm_common".
			bgmMain.clip = Resources.Load<AudioClip>("Sound/" + this.tblBgm[no].main);
			bgmMain.loop = this.tblBgm[no].isLoop;
			bgmMain.volume = 1f;
			bgmMain.Play();
		}
	}
	/// <summary>BGM停止(共通外部用)</summary>
	public void stopBgm() {
		// Clearing playBgmNo lets the next playBgm of any track start instead of being skipped as
		// a duplicate.
		this.playBgmNo = BGM.STOP;
		stopBgm(ref this.bgmMain);
	}
	/// <summary>BGM停止</summary>
	private void stopBgm(ref AudioSource bgm) {
		if (bgm != null) {
			// Volume is zeroed and the clip released; playBgm sets volume back to 1.
			bgm.volume = 0;
			bgm.Stop();
			bgm.clip = null;
		}
	}
}
