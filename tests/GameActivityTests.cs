using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameActivityTests : GameTest
{
	[Fact]
	public void StartShowsTitle()
	{
		StartGame();

		Assert.NotNull(GameObject.Find("Main Camera/Canvas/ActivityTitle/StartButton"));
		Assert.False(WebView.visibility);
		Assert.Null(GameObject.Find("Footer"));
		Assert.True(Saw("navigation bar: Hidden"));
		// Start-up also starts attribution with the configured app token in the Production
		// environment.
		Assert.True(Saw("attribution: start YOUR_ADJUST_APP_TOKEN Production"));
	}

	[Fact]
	public void SignInFailsOnTitleThenLoadsStartPage()
	{
		StartGame();
		// Answer returns the earlier login answer so that it can be put back after the failing
		// attempt. Result -52 shows a dialog that carries the server's error text.
		string login = Answer("api_members/login", "{\"_sys\":{\"result\":-52,\"error\":\"トークンが無効です\"}}");

		Click("Main Camera/Canvas/ActivityTitle/StartButton");
		Until(() => Saw("dialog: 通信エラーが発生しました / トークンが無効です"));

		// After the failure the title stays, the indicator is hidden and the web view remains
		// hidden.
		Assert.NotNull(TitleActivity.instance);
		Assert.False(IndicatorManager.isDisp);
		Assert.False(WebView.visibility);
		com.jinkyosha.nativedialog.NativeDialog.Press(0);
		Answer("api_members/login", login);

		Click("Main Camera/Canvas/ActivityTitle/StartButton");
		Until(() => WebView.visibility);

		// Registration goes out once across both taps while login is sent on each; the page then
		// loads mypage and money comes from get_player.
		Assert.Single(Sent("api_members/register"));
		Assert.Equal(2, Sent("api_members/login").Length);
		Assert.Single(Sent("api_settings/get_player"));
		Assert.Equal("https://game.example/mypage", WebView.GetUrl());
		Assert.Null(TitleActivity.instance);
		Assert.Equal(300, UserManager.money);
	}

	[Fact]
	public void PageCommands()
	{
		SignIn();
		var badge = GameObject.Find("Footer/Button2/Badge/BadgeBase");
		Assert.Null(badge);

		// A message that is not JSON must be ignored without a script exception, which
		// GameTest.Dispose would report.
		Page("not json");
		Page("{\"cmd\":\"dispFooter\",\"sw\":1}");
		Page("{\"cmd\":\"footerBadge\",\"id\":2,\"cnt\":3}");
		Assert.Equal("3", GameObject.Find("Footer/Button2/Badge/BadgeBase/Text").GetComponent<Text>().text);
		Assert.True(Enumerable.Range(1, 5).All(i => GameObject.Find("Footer/Button" + i).GetComponent<Button>().interactable));
		// Showing the footer sets the web view's bottom margin to 168; hiding it below puts the
		// margin back to 0.
		Assert.Equal(168, WebView.margins[3]);
		Page("{\"cmd\":\"footerBadge\",\"id\":2,\"cnt\":0}");
		Assert.Null(GameObject.Find("Footer/Button2/Badge/BadgeBase"));

		// Mode 2 keeps the footer but disables some buttons: Button1 stays on and Button3 is off.
		Page("{\"cmd\":\"dispFooter\",\"sw\":2}");
		Assert.True(GameObject.Find("Footer/Button1").GetComponent<Button>().interactable);
		Assert.False(GameObject.Find("Footer/Button3").GetComponent<Button>().interactable);
		Page("{\"cmd\":\"dispFooter\",\"sw\":0}");
		Assert.Null(GameObject.Find("Footer"));
		Assert.Equal(0, WebView.margins[3]);

		Page("{\"cmd\":\"openUrl\",\"url\":\"https://example.com/help\"}");
		Assert.True(Saw("open url outside: https://example.com/help"));
		Page("{\"cmd\":\"openWebView\",\"url\":\"https://game.example/event\"}");
		Assert.Equal("https://game.example/event", WebView.GetUrl());
		Assert.True(WebView.visibility);

		Page("{\"cmd\":\"sound\",\"type\":\"TITLE\"}");
		Assert.True(Saw("bgm: play bgm_title"));
		Page("{\"cmd\":\"sound\",\"type\":\"STOP\"}");
		Assert.True(Saw("bgm: stop bgm_title"));

		// tutorial_end sends the attribution event and returns the page to mypage.
		Page("{\"cmd\":\"scene\",\"scene\":\"tutorial_end\"}");
		Assert.True(Saw("attribution: event YOUR_ADJUST_EVENT_TOKEN"));
		Assert.Equal("https://game.example/mypage", WebView.GetUrl());

		Page("{\"cmd\":\"scene\",\"scene\":\"top\"}");
		Assert.NotNull(TitleActivity.instance);
		Assert.False(WebView.visibility);
	}

	[Fact]
	public void FooterTapAndServerInterruptLoadPages()
	{
		SignIn();
		Page("{\"cmd\":\"dispFooter\",\"sw\":1}");

		Click("Main Camera/Canvas/GameActivity/Footer/Button3");
		Assert.Equal("https://game.example/match", WebView.GetUrl());

		// An interrupt in _sys redirects the web view to its url even though the call was an
		// unrelated get_player.
		Answer("api_settings/get_player", "{\"_sys\":{\"result\":1,\"interrupt\":{\"category\":\"MAINTENANCE\",\"url\":\"https://game.example/maintenance\"}},\"id\":1}");
		Call(new ApiSettingsGetPlayer());
		Wait(0.5f);

		Assert.Equal("https://game.example/maintenance", WebView.GetUrl());
		Assert.True(WebView.visibility);
	}
}
