using System.Linq;
using UnityEngine;

/// <summary>
/// 汎用文字列拡張メソッド.
/// </summary>
public static class StringExtensions
{
	/// <summary>
	/// フォーマット済みstring生成.
	/// </summary>
	/// <remarks>本来はインスタンスメソッドにすべき.</remarks>
	/// <returns>結果文字列.</returns>
	/// <param name="format">元のフォーマットパターン.</param>
	/// <param name="values">フォーマット引数.</param>
	public static string Formats(this string format, params object[] values)
	{
		// Throws FormatException when a placeholder has no matching value, e.g.
		// "{1}".Formats("a").
		return string.Format(format, values);
	}
	
	/// <summary>
	/// nullまたは長さ0かどうか
	/// </summary>
	/// <param name="self">self.</param>
	public static bool IsNullOrEmpty(this string self)
	{
		return string.IsNullOrEmpty(self);
	}

	/// <summary>
	/// 現在時刻と共にデバッグ出力用の文字列を作成
	/// </summary>
	public static string Time(this string str)
	{
		// Prefixes the local month, day and 24-hour time in brackets.
		return string.Format("[{0}] {1}" , System.DateTime.Now.ToString("MM/dd HH:mm:ss") , str);
	}

	/// <summary>
	/// コンテナ内に含まれるかどうか
	/// </summary>
	public static bool Contains<T>(this T str , params T[] values)
	{
		// With a single string argument on a string, the instance string.Contains is chosen
		// instead of this method. A null entry in values throws.
		return values.Any(c => c.Equals(str));
	}

	/// <summary>
	/// 文字色指定
	/// </summary>
	/// <param name="str">文字列.</param>
	/// <param name="color">HTMLカラーコード.</param>
	public static string C(this string str , string color)
	{
		// This method and the helpers below return str unchanged. Colour, size and style arguments
		// are not applied, so the text shows exactly as given.
		return str;
	}

	/// <summary>
	/// 文字サイズ指定
	/// </summary>
	/// <param name="str">文字列.</param>
	/// <param name="size">文字サイズ(単位不明).</param>
	public static string Size(this string str , int size)
	{
		return str;
	}

	/// <summary>
	/// 文字列をそのまま返す
	/// </summary>
	/// <param name="str">文字列.</param>
	public static string M(this string str)
	{
		return str;
	}

	/// <summary>
	/// 斜体化指定
	/// </summary>
	/// <param name="str">文字列.</param>
	public static string I(this string str)
	{
		return str;
	}

	/// <summary>
	/// 太字化指定
	/// </summary>
	/// <param name="str">文字列.</param>
	public static string B(this string str)
	{
		return str;
	}
	
	/// <summary>
	/// 大文字化指定
	/// </summary>
	/// <param name="str">文字列.</param>
	public static string L(this string str)
	{
		return str;
	}

	/// <summary>
	/// 小文字化指定
	/// </summary>
	/// <param name="str">文字列.</param>
	public static string S(this string str)
	{
		return str;
	}

}
