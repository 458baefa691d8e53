/*
 * Runs the game without a device. It starts a GameServer on GAME_SERVER_DATA, or on
 * GameServer/data beside the program, and publishes its URL as GAME_API_URL. It then loads the
 * scene and steps Engine frames of 1/60 second in a loop. A background thread queues standard
 * input lines, and the loop takes at most one command per frame and none while a wait is pending.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part on a phone: starts the stand-in game server, loads the scene, runs the frames and passes on
/// the player's input, read from standard input one command a line:
/// click PATH | js JSON | press N | wait SECONDS | screen | quit
/// </summary>
public static class Program
{
	public static void Main()
	{
		string data = Environment.GetEnvironmentVariable("GAME_SERVER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "GameServer", "data");
		using (var server = new GameServer(data)) {
			Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
			GameScene.Load();

			var lines = new BlockingCollection<string>();
			new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				// Marking the end of input lets the loop stop once the queue is empty and any wait
				// has passed.
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			float waitUntil = 0f;
			while (true) {
				// Each pass passes 1/60 to Engine.Frame whatever the sleep really took; waits are
				// measured against Time.time.
				Engine.Frame(1f / 60f);
				Thread.Sleep(16);
				string line;
				if (Time.time < waitUntil || !lines.TryTake(out line)) {
					if (lines.IsCompleted && Time.time >= waitUntil) break;
					continue;
				}
				// Only the first space splits, so "click Main
				// Camera/Canvas/GameActivity/Footer/Button1" keeps the space inside the path in
				// arg.
				string[] words = line.Trim().Split(' ', 2);
				string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
				// A command word not listed below is ignored without a message.
				switch (words[0]) {
				case "click":
					var target = GameObject.Find(arg);
					var button = target != null ? target.GetComponent<Button>() : null;
					if (button != null) button.OnPointerClick(new PointerEventData());
					else Console.WriteLine("no button at " + arg);
					break;
				case "js":
					var web = GameObject.Find("WebViewObject");
					// The JSON is URL-escaped before being passed to CallFromJS.
					if (web != null && web.GetComponent<WebViewObject>() != null) web.GetComponent<WebViewObject>().CallFromJS(Uri.EscapeDataString(arg));
					break;
				case "press":
					com.jinkyosha.nativedialog.NativeDialog.Press(int.Parse(arg));
					break;
				case "wait":
					// InvariantCulture makes "0.5" parse the same under any system locale.
					waitUntil = Time.time + float.Parse(arg, CultureInfo.InvariantCulture);
					break;
				case "screen":
					foreach (GameObject root in Engine.Roots) PrintScreen(root.transform, string.Empty);
					break;
				case "quit":
					return;
				}
			}
		}
	}

	/// <summary>
	/// Prints the hierarchy depth first, two spaces deeper per level, with each object's text,
	/// button state and web view state.
	/// </summary>
	static void PrintScreen(Transform transform, string indent)
	{
		GameObject go = transform.gameObject;
		// Returning here also skips every child, so nothing under an inactive object is printed.
		if (!go.activeSelf) return;
		string line = indent + go.name;
		var text = go.GetComponent<Text>();
		if (text != null) line += " \"" + text.text.Replace("\n", " ") + "\"";
		var button = go.GetComponent<Button>();
		if (button != null) line += button.interactable ? " [button]" : " [button, not interactable]";
		var web = go.GetComponent<WebViewObject>();
		if (web != null) line += " [web view " + (web.visibility ? "visible " : "hidden ") + web.GetUrl() + ", margins " + string.Join(",", web.margins) + "]";
		Console.WriteLine(line);
		foreach (Transform child in transform) PrintScreen(child, indent + "  ");
	}
}
