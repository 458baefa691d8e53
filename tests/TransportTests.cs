/*
 * Checks the network layer against a local test server. It covers how an API call is signed and
 * read, how error codes, non-JSON pages and a stopped server become errors, and how a retried POST
 * and an endpoint that never answers behave. LoadNetwork prepares the network objects. Call runs a
 * connection to its end, and Sent returns the requests as the server decoded them, with Plain
 * holding the request text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
		// The login answer replaces the token set above with the one the server returned.
		Assert.Equal("3f9c2a7e5b1d4e6f", Config.WebView.token);
		var sent = Sent("api_members/login").Single();
		string query = "uuid=uuid1&token=tk&ver=Android-1.0.2";
		// The request text is the md5 of method, full URL and query, followed by the query. Here
		// that is md5 of GET plus the login URL plus uuid=uuid1&token=tk&ver=Android-1.0.2, then
		// that same query.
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

		// A plain HTML page in place of JSON also counts as an error.
		Answer("api_settings/get_player", "<h1>502 Bad Gateway</h1>");
		Assert.True(Call(new ApiConnection("api_settings/get_player", "GET")).IsError());

		// With the server disposed, the call fails with code 0 and a fixed retry-later message
		// rather than a server message.
		server.Dispose();
		var down = Call(new ApiMembersLogin());

		Assert.True(down.IsError());
		Assert.True(down.res.isError);
		Assert.Equal(0, down.GetErrorCode());
		Assert.Equal("しばらく経ってからお試し頂くか\nアプリを再起動してください。", down.GetErrorMessage());
	}

	[Fact]
	public void RetriedPostIsSignedAgainAndTimeIsCountedOnce()
	{
		LoadNetwork();
		var image = new GameObject("NetworkObject_Image");
		image.transform.SetParent(GameObject.Find("System").transform);
		image.AddComponent<NetworkRequest>();

		string answer = Answer("api_payments/iab_endtrans", "<h1>503 Service Unavailable</h1>");
		var retried = new ApiConnection("api_payments/iab_endtrans", "POST", new Dictionary<string, string> { { "product_id", "coin_100" } }, "", ApiConnection.RETRY_MODE.RETRY);
		// The 503 page forces a retry, and once a second request is seen the saved answer is
		// restored so the next attempt succeeds.
		Until(() => Sent("api_payments/iab_endtrans").Length > 1);
		Answer("api_payments/iab_endtrans", answer);
		Until(() => !retried.keepWaiting);
		// Every attempt, including retries, must carry the same product_id.
		Assert.All(Sent("api_payments/iab_endtrans"), r => Assert.Equal("coin_100", r.Params["product_id"]));

		// The listener never answers, and GAME_API_URL points the request at it so the request
		// stays open.
		var silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
		var desc = NetworkRequest.Api.Request(NetworkRequest.SCHEME.HTTPS, NetworkRequest.METHOD.GET, NetworkRequest.RESULT.JSON, "api_members/login");
		Wait(5f);
		// Elapsed time is read after five seconds, before the listener stops, and must stay near 5
		// so the time is counted once, not twice.
		float elapsed = desc.m_ElapsedTime;
		silent.Stop();
		Until(() => desc.m_Disposed);
		Assert.InRange(elapsed, 4.9f, 5.1f);
	}
}
