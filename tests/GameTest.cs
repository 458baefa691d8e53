using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh scene, device storage and stand-in server for each test.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly GameServer server;
	readonly string data;

	protected GameTest()
	{
		Engine.Reset();
		android.app.Activity.dataDir = Directory.CreateTempSubdirectory().FullName;
		data = Path.Combine(android.app.Activity.dataDir, "server");
		string source = Path.Combine(AppContext.BaseDirectory, "GameServer", "data");
		// Each test gets its own copy of the answers, so the file rewrites done by Answer never
		// reach other tests.
		foreach (string file in Directory.GetFiles(source, "*.json", SearchOption.AllDirectories)) {
			string target = Path.Combine(data, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		server = new GameServer(data);
		Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
		DoubleClick.Clear(0f);
	}

	public void Dispose()
	{
		bool failed = Saw("exception:");
		Engine.Reset();
		UnityEngine.Purchasing.StoreStandIn.PayForTests(false);
		UnityEngine.Purchasing.StoreStandIn.available = true;
		jp.bradefen.GCM.GCMMain.playServices = "true";
		server.Dispose();
		Directory.Delete(android.app.Activity.dataDir, true);
		Assert.False(failed, "a script threw");
	}

	/// <summary>Sets the server's answer for an API and gives back the one it had.</summary>
	protected string Answer(string api, string json)
	{
		string file = Path.Combine(data, api + ".json");
		string before = File.ReadAllText(file);
		File.WriteAllText(file, json);
		return before;
	}
	protected GameServer.Request[] Sent(string api) { return server.Requests.Where(r => r.Api == api).ToArray(); }
	/// <summary>
	/// Saw and Count match substrings, so for example "bgm: stop" matches a stop line for any
	/// track.
	/// </summary>
	protected static bool Saw(string text) { lock (Engine.Printed) return Engine.Printed.Any(l => l.Contains(text)); }
	protected static int Count(string text) { lock (Engine.Printed) return Engine.Printed.Count(l => l.Contains(text)); }
	/// <summary>
	/// Steps the engine for the given span of time, using a condition that is never met.
	/// </summary>
	protected static void Wait(float seconds) { Engine.RunUntil(() => false, seconds); }
	/// <summary>
	/// Fails the test if the condition is still false after 30 seconds of engine time.
	/// </summary>
	protected static void Until(Func<bool> done) { Assert.True(Engine.RunUntil(done, 30f)); }

	protected static void LoadNetwork()
	{
		Engine.Load(() => new GameObject("NetworkObject_Api").transform.SetParent(new GameObject("System").transform));
		GameObject.Find("NetworkObject_Api").AddComponent<NetworkRequest>();
	}

	protected static T Call<T>(T con) where T : ApiConnection
	{
		Until(() => !con.keepWaiting);
		return con;
	}

	protected static void Click(string path)
	{
		GameObject.Find(path).GetComponent<Button>().OnPointerClick(new PointerEventData());
		// Waits 0.9 s afterwards, the same gap HelperTests leaves between accepted taps, so that a
		// following Click is not refused as a double tap.
		Wait(0.9f);
	}

	protected static void Page(string json)
	{
		// The JSON is URL-escaped before it reaches the web view's callback, then the engine runs
		// long enough for the command to act.
		WebView.CallFromJS(Uri.EscapeDataString(json));
		Wait(0.5f);
	}

	protected static WebViewObject WebView { get { return GameObject.Find("WebViewObject").GetComponent<WebViewObject>(); } }

	/// <summary>The game as it starts: the title is up and the push token is sent.</summary>
	protected static void StartGame()
	{
		GameScene.Load();
		Until(() => TitleActivity.instance != null && PushTokenManager.instance == null);
	}

	/// <summary>Start, tap the title, and wait for the game page and the store.</summary>
	protected static void SignIn()
	{
		StartGame();
		Click("Main Camera/Canvas/ActivityTitle/StartButton");
		// Signing in is complete only when the page is visible and the store has finished
		// initializing.
		Until(() => WebView.visibility && IAPManager.instance.initResult == IAPManager.InitResult.END);
	}
}
