using System;

/// <summary>
/// Enum拡張.
/// </summary>
public static class EnumExt
{
	/// <summary>
	/// 数値からenumへ変換.
	/// </summary>
	public static T ParseNum<T>(int value) where T : struct, Enum
	{
		return (T)Enum.ToObject(typeof(T), value);
	}

	/// <summary>
	/// 文字列がenumの名前かどうか.
	/// </summary>
	public static bool Contains<T>(this string key) where T : struct, Enum
	{
		return key != null && Enum.IsDefined(typeof(T), key);
	}

	/// <summary>
	/// 名前からenumへ変換.
	/// </summary>
	public static T ParseKey<T>(this string key) where T : struct, Enum
	{
		return (T)Enum.Parse(typeof(T), key);
	}
}
