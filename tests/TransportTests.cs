using System.Linq;
using UnityEngine;
using Xunit;

public class TransportTests : GameTest
{
	[Fact]
	public void ApiCallIsSignedEncryptedAndItsAnswerRead()
	{
		LoadNetwork();
		UserManager.setUUID("uuid1", "RELEASE");
		Config.WebView.token = "tk";

		var con = Call(new ApiMembersLogin());

		Assert.False(con.IsError());
		Assert.False(con.res.isError);
		Assert.Equal("https://game.example/mypage", Config.WebView.startPage);
		Assert.Equal("https://game.example/team", Config.WebView.footer[2].url);
		Assert.Equal("3f9c2a7e5b1d4e6f", Config.WebView.token);
		var sent = Sent("api_members/login").Single();
		string query = "uuid=uuid1&token=tk&ver=Android-1.0.2";
		Assert.Equal(Util.md5("GET" + "https://api.game.example/api_members/login" + query) + query, sent.Plain);
	}

	[Fact]
	public void ServerErrorAndServerDownAreErrors()
	{
		LoadNetwork();
		Answer("api_settings/get_player", "{\"_sys\":{\"result\":-52,\"error\":\"トークンが無効です\"}}");

		var con = Call(new ApiConnection("api_settings/get_player", "GET"));

		Assert.True(con.IsError());
		Assert.Equal(-52, con.GetErrorCode());
		Assert.Equal("トークンが無効です", con.GetErrorMessage());
		Assert.True(Saw("dialog: 通信エラーが発生しました / トークンが無効です [エラーコード:-52]"));

		server.Dispose();
		var down = Call(new ApiMembersLogin());

		Assert.True(down.IsError());
		Assert.True(down.res.isError);
		Assert.Equal(0, down.GetErrorCode());
		Assert.Equal("しばらく経ってからお試し頂くか\nアプリを再起動してください。", down.GetErrorMessage());
	}
}
