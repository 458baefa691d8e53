// Stand-in for the Unity engine: value types, attributes, time, screen, input, application, audio and resources.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
		public override bool Equals(object o) { return o is Vector2 && this == (Vector2)o; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode(); }
		public override string ToString() { return string.Format("({0}, {1})", x, y); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	}

	public struct Vector4
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static implicit operator Vector2(Vector4 v) { return new Vector2(v.x, v.y); }
	}

	/// <summary>Translation only: the scripts read the position column.</summary>
	public struct Matrix4x4
	{
		Vector4 column3;
		public static Matrix4x4 Translate(Vector3 v) { return new Matrix4x4 { column3 = new Vector4(v.x, v.y, v.z, 1f) }; }
		public Vector4 GetColumn(int index)
		{
			if (index == 3) return column3;
			var v = new Vector4();
			if (index == 0) v.x = 1f; else if (index == 1) v.y = 1f; else v.z = 1f;
			return v;
		}
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(Vector2 position, Vector2 size) { x = position.x; y = position.y; width = size.x; height = size.y; }
		public bool Contains(Vector2 p) { return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height; }
		public bool Contains(Vector3 p) { return Contains((Vector2)p); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
	}

	public static class Mathf
	{
		public static float Abs(float f) { return Math.Abs(f); }
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) { return random.Next(min, max); }
		/// <summary>
		/// Never returns max, because NextDouble stays below 1; Unity's float Range can return max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	/// <summary>Device values; the host may set them.</summary>
	public static class Screen
	{
		/// <summary>
		/// Unity reports the real screen size here, but these stay at 1080 by 1920 until something
		/// assigns them.
		/// </summary>
		public static int width = 1080;
		public static int height = 1920;
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork,
	}

	public static class Application
	{
		/// <summary>The host may set it.</summary>
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>
		/// Built from the process's base directory, whereas Unity's Android path points inside the
		/// installed package.
		/// </summary>
		public static string streamingAssetsPath { get { return "jar:file://" + AppDomain.CurrentDomain.BaseDirectory + "!/assets"; } }
		/// <summary>
		/// Only prints the URL, whereas Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Engine.Print("open url outside: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Print("log: " + message); }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public struct Touch
	{
		public TouchPhase phase;
	}

	public static class Input
	{
		/// <summary>The host sets the touches of the frames to come.</summary>
		public static Touch[] touches = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
	}

	public abstract class PropertyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName, int order = 0) { }
	}

	public class Sprite : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
			if (isPlaying) Engine.Print("bgm: play " + clip.name + (loop ? " (loop)" : string.Empty));
		}

		public void Stop()
		{
			if (isPlaying) Engine.Print("bgm: stop " + clip.name);
			isPlaying = false;
		}
	}

	public static class AudioListener
	{
		/// <summary>
		/// These are plain fields with no effect on playback; in Unity they pause and scale all
		/// audio.
		/// </summary>
		public static bool pause;
		public static float volume = 1f;
	}

	public static class Resources
	{
		/// <summary>An asset the host registered; a component type is looked up on a registered object.</summary>
		public static T Load<T>(string path) where T : Object
		{
			Object asset;
			if (!Engine.assets.TryGetValue(path, out asset)) return null;
			if (asset is GameObject && typeof(Component).IsAssignableFrom(typeof(T))) return ((GameObject)asset).GetComponent<T>();
			return asset as T;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>Only the namespace is used.</summary>
	static class SceneManager
	{
	}
}
