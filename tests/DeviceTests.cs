using System.Globalization;
using System.IO;
using System.Linq;
using com.jinkyosha.nativedialog;
using UnityEngine;
using Xunit;

public class DeviceTests : GameTest
{
	[Fact]
	public void PushTokenIsStoredAndSent()
	{
		StartGame();

		string token = UserManager.getPushToken();
		Assert.False(string.IsNullOrEmpty(token));
		// The stored token must match the gcm_token field of the single set_player request, so
		// start-up sends it exactly once.
		Assert.Equal(token, Sent("api_settings/set_player").Single().Params["gcm_token"]);
	}

	[Fact]
	public void PlayServicesUnavailableAskAgainThenGiveUp()
	{
		// Any value other than "true" makes start-up raise the Play Services dialog; Dispose sets
		// it back to "true" for later tests.
		jp.bradefen.GCM.GCMMain.playServices = "SERVICE_VERSION_UPDATE_REQUIRED";
		GameScene.Load();
		Until(() => Saw("dialog: Google Play開発者サービス / 再度チェックしますか？"));

		// Button 0 asks to check again, so the same dialog comes back (two prints in all) and
		// set_player is still held back.
		NativeDialog.Press(0);
		Until(() => Count("dialog: Google Play開発者サービス") == 2);
		Assert.Empty(Sent("api_settings/set_player"));

		// Button 1 gives up; the push manager then finishes and set_player goes out once anyway.
		NativeDialog.Press(1);
		Until(() => PushTokenManager.instance == null);
		Assert.Single(Sent("api_settings/set_player"));
	}

	[Fact]
	public void SetPlayerSendsSettingsAndAnErrorKeepsThem()
	{
		LoadNetwork();
		UserManager.username = "なまえ";
		UserManager.isEnableBGM = false;
		UserManager.isEnableSE = true;
		UserManager.isEnablePush = false;
		UserManager.setPushToken("tok");

		// Each requested key maps to a form field (bgm to sound, se to effect, push to
		// push_notice, token to gcm_token), and flags are sent as "0" or "1".
		var con = Call(new ApiSettingsSetPlayer(new[] { "name", "bgm", "se", "push", "token" }));

		var sent = Sent("api_settings/set_player").Single().Params;
		Assert.Equal(new[] { "なまえ", "0", "1", "0", "tok" }, new[] { "name", "sound", "effect", "push_notice", "gcm_token" }.Select(k => sent[k]));
		Assert.False(con.res.isError);
		// A successful answer overwrites the local values set above with the server's: member
		// 1024, name プレイヤー, BGM and push on.
		Assert.Equal(1024, UserManager.memberId);
		Assert.Equal("プレイヤー", UserManager.username);
		Assert.True(UserManager.isEnableBGM && UserManager.isEnablePush);

		// A _sys result of -1 marks the call as failed with an error number, and the name in the
		// failing answer must not be applied.
		Answer("api_settings/set_player", "{\"_sys\":{\"result\":-1},\"name\":\"other\"}");
		var failed = Call(new ApiSettingsSetPlayer(new[] { "name" }));
		Assert.True(failed.res.isError && failed.res.hasErrorNo);
		Assert.Equal("プレイヤー", UserManager.username);
	}

	[Fact]
	public void SoundManagerPlaysKnownBgmOnce()
	{
		// Registered so that loading the Sound/bgm_title resource finds a clip whose name shows up
		// in the printed bgm lines.
		Engine.Register("Sound/bgm_title", new AudioClip { name = "bgm_title" });
		Engine.Load(() => new GameObject("SoundManager").AddComponent<SoundManager>());
		UserManager.isEnableBGM = true;

		SoundManager.instance.playBgm("TITLE");
		// Neither a repeat of the playing track nor the lowercase name plays it again or stops it,
		// so exactly one play line is printed.
		SoundManager.instance.playBgm("TITLE");
		SoundManager.instance.playBgm("title");
		Assert.Equal(1, Count("bgm: play bgm_title"));
		Assert.False(Saw("bgm: stop"));
		// Passing true forces the track to start again even though it is already playing.
		SoundManager.instance.playBgm("TITLE", true);
		Assert.Equal(2, Count("bgm: play bgm_title"));

		UserManager.isEnableBGM = false;
		// With BGM switched off the common track is never played, yet STOP still stops the title
		// track. Two stop lines exist in all since the forced restart.
		SoundManager.instance.playBgm(SoundManager.BGM.COMMON);
		Assert.False(Saw("bgm_common"));
		SoundManager.instance.playBgm("STOP");
		Assert.Equal(2, Count("bgm: stop bgm_title"));
		UserManager.isEnableBGM = true;
	}

	[Fact]
	public void OneNativeDialogAtATime()
	{
		int first = -1;
		bool second = false;
		// A second ShowDialog while A is open is refused: B is never printed, its callback never
		// runs, and no dialog object is left once A is answered.
		NativeDialogObject.ShowDialog("A", "a", "OK", "NG", null, no => first = no);
		NativeDialogObject.ShowDialog("B", "b", "OK", null, null, no => second = true);
		Assert.True(Saw("dialog: A / a [0:OK] [1:NG]"));
		Assert.False(Saw("dialog: B"));

		NativeDialog.Press(1);
		Assert.Equal(1, first);
		Assert.False(second);
		Assert.Null(GameObject.Find("NativeDialog"));

		// With no callback, the pressed index is polled through GetButton; EndDialog resets it to
		// -1.
		NativeDialogObject.ShowDialog("C", "c", "OK", null, null);
		NativeDialog.Press(0);
		Assert.Equal(0, NativeDialogObject.GetButton());
		NativeDialogObject.EndDialog();
		Assert.Equal(-1, NativeDialogObject.GetButton());

		NativeDialogObject.ShowToast("saved");
		Assert.True(Saw("toast: saved"));
	}

	[Fact]
	public void DeviceCalls()
	{
		Util.Init();
		Assert.Equal("1.0.2", Util.getVersionName());
		Assert.Equal("102", Util.getVersionCode());
		// The manufacturer is capitalized and is not repeated when the model already begins with
		// it, so both models give "Samsung SC-02M".
		android.os.Build.MANUFACTURER = "samsung";
		android.os.Build.MODEL = "SC-02M";
		Assert.Equal("Samsung SC-02M", Util.getDeviceName());
		android.os.Build.MODEL = "samsung SC-02M";
		Assert.Equal("Samsung SC-02M", Util.getDeviceName());
		Assert.Equal("8.1.0", Util.getOSVersion());
		Assert.Equal("27", Util.getOSVersion(true));
		Assert.Equal(8, Util.getOSMajorVersion());
		Assert.Equal("ja_JP", Util.getLocale());
		Assert.Equal("Asia/Tokyo", Util.getTimezone());
		Assert.False(Util.isTablet());
		// A smallest width of 600 dp turns isTablet true, while the default width gives false.
		android.content.res.Resources.smallestScreenWidthDp = 600;
		Assert.True(Util.isTablet());
		Assert.Equal(2.625f, Util.getScreenScale());
		Assert.Equal(Config.RELEASE.BUNDLE_ID_A, Util.getPackageName());
		Assert.True(Directory.Exists(Util.getFilesPath()) && Directory.Exists(Util.getCachePath()));
		Assert.Null(Util.getPushNotificationData());
		// Push data is read from the launch intent's "mid" extra, which is null until it is set.
		android.app.Activity.intent.extras["mid"] = "42";
		Assert.Equal("42", Util.getPushNotificationData());
		Assert.Equal(63f, Util.getStatusBarHeight());
		Assert.Equal(126f, Util.getNavigationBarHeight());
		Assert.Contains("samsung SC-02M", Util.getDeviceInfo());

		Util.SetBrightness(0.3f);
		// Util's brightness and UserManager's stored brightness are the same value.
		Assert.Equal(0.3f, Util.GetBrightness());
		Assert.Equal(0.3f, UserManager.getBrightness());
		Assert.True(Util.GetAvailableStorageSize() > 0);
		Util.setClipBoard("abc");
		Assert.Equal("abc", com.bradefen.util.Util.clipboard);
		Util.EnableRotateLockMan(true);
		Assert.True(com.bradefen.util.MainActivity.rotateLock);
		string image = Path.Combine(Util.getCachePath(), "shot.png");
		Util.WriteImageAlbum(image, new byte[] { 1, 2, 3 });
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(image));
	}

	[Fact]
	public void UserDataIsKeptPerServerName()
	{
		Util.Init();
		var culture = CultureInfo.CurrentCulture;
		// Reading under de-DE, where the decimal separator is a comma, checks that the stored
		// default still reads as 0.5. The culture is restored before the assertion so a failure
		// cannot leave it changed.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		float brightness = UserManager.getBrightness();
		CultureInfo.CurrentCulture = culture;
		Assert.Equal(0.5f, brightness);
		// UUIDs are kept per server name: an explicit one for RELEASE, a generated one of 32 hex
		// digits for STAGING, and an empty string when no name is given.
		UserManager.setUUID("u-release", "RELEASE");
		UserManager.generateUUID("STAGING");
		UserManager.setPushToken("push");
		UserManager.setBrightness(0.25f);
		UserManager.setUrlScheme("girlfoot://top");

		Assert.Equal("u-release", UserManager.getUUID("RELEASE"));
		Assert.Matches("^[0-9a-f]{32}$", UserManager.getUUID("STAGING"));
		Assert.Equal(string.Empty, UserManager.getUUID());
		Assert.Equal("push", UserManager.getPushToken());
		Assert.Equal(0.25f, UserManager.getBrightness());
		Assert.Equal("girlfoot://top", UserManager.getUrlScheme());

		float[] given = { 0f, 0.05f, 0.1f, 0.5f, 1f, 1.5f, -0.5f };
		// Worked values: 0 and 0.05 rise to the 0.1 floor, 1.5 drops to 1, and -0.5 also gives 1.
		Assert.Equal(new[] { 0.1f, 0.1f, 0.1f, 0.5f, 1f, 1f, 1f }, given.Select(UserManager.limitBrightness));
	}
}
