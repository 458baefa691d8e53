// Stand-in for the web view plug-in (the renderer is not rebuilt): it keeps the URL, visibility and margins and
// prints loads and visibility. A load completes at once. The page's messages arrive through CallFromJS, as the
// plug-in's native side delivers them.
using System;
using System.IO;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public delegate void Callback(string message);

	Callback onJS;
	string url;
	public bool visibility { get; private set; }
	public int[] margins { get; private set; } = new int[4];

	public void Init(Callback cb = null, bool transparent = false, bool zoom = true) { onJS = cb; }

	public void LoadURL(string url, bool clearCache = false)
	{
		this.url = url;
		Engine.Print("web view: load " + url);
	}

	public void Reload() { Engine.Print("web view: reload " + url); }
	public string GetUrl() { return url; }
	public int Progress() { return 100; }

	public void SetVisibility(bool v)
	{
		if (visibility != v) Engine.Print("web view: " + (v ? "shown" : "hidden"));
		visibility = v;
	}

	public void SetMargins(int left, int top, int right, int bottom) { margins = new[] { left, top, right, bottom }; }
	public void SetClearCache() { }
	public void SetHardwareAccelerated(bool enabled) { }
	public void SetApplicationPause(bool paused) { }

	/// <summary>The page sends a message (the JavaScript side calls Unity.call(message)).</summary>
	public void CallFromJS(string message)
	{
		if (onJS != null) onJS(message);
	}

	public static void WriteImageToGallary(string path, byte[] bytes) { File.WriteAllBytes(path, bytes); }
}
