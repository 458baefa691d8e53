using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class JsonDataExtensions
{
	public static bool Contains(this JsonData json,string key)
	{
		// This lookup runs before the try blocks in the methods below, so an exception it throws
		// reaches the caller.
		return(((IDictionary)json).Contains(key));
	}

	/// <summary>
	/// A missing key gives def. A stored null makes ToString throw, so err (null by default) is
	/// returned.
	/// </summary>
	public static string GetString(this JsonData json,string key,string def="",string err=null)
	{
		if (json.Contains (key) == false)
            return def;

        try
        {
            return(json[key].ToString());
        }
		catch
        {
            return err;
        }
	}

	/// <summary>
	/// JsonDataから指定されたキーの値を数値として取り出す.
	/// </summary>
	/// <remarks>本来はインスタンスメソッドになるべき.</remarks>
	/// <param name="json">JsonData.</param>
	/// <param name="key">Key or Index.</param>
	/// <param name="def">値がNullの場合の既定値</param>
	/// <param name="err">パースに失敗するか、JsonDataからIntが取り出せない場合の値</param>
	/// <returns>取り出した値</returns>
	public static int GetInt(this JsonData json,string key,int def=0,int err=int.MaxValue)
	{
		if (json.Contains (key) == false)
			return def;
		
		try
		{
			// The value is parsed from its text. "12" gives 12, but "1.5" or a value beyond int
			// range gives err. The default int.MaxValue tells a failed parse apart from a missing
			// key, which gives 0.
			return(int.Parse(json[key].ToString()));
		}
		catch
		{
			return err;
		}
	}

	/// <summary>
	/// JsonDataの配列を数値のリストとして取り出す.
	/// </summary>
	/// <remarks>本来はインスタンスメソッドになるべき.</remarks>
	/// <param name="json">JsonData.</param>
	/// <param name="key">Key or Index.</param>
	/// <param name="def">値がNullの場合の既定値</param>
	/// <param name="err">パースに失敗するか、JsonDataからIntが取り出せない場合の値</param>
	/// <returns>取り出した値のリスト</returns>
	public static List<int> GetIntArray(this JsonData json,string key,List<int> def=null,List<int> err=null)
	{
		if (json.Contains (key) == false || json[key] == null)
		{
			// A missing key or a null value never gives null: the result is def or a new empty list.
			return def ?? (new List<int>());
		}
		
		List<int> list = new List<int>();
		JsonData arr = json[key];
		
		for (int i = 0; i < arr.Count; ++i)
		{
			try
			{
				list.Add(int.Parse(arr[i].ToString()));
			}
			catch
			{
				// One bad element discards the whole list and returns err, null by default.
				return err;
			}
		}
		
		return list;
	}

	/// <summary>
	/// Jsonデータから指定されたキーの値を、1かどうかのboolとして取り出す.
	/// </summary>
	/// <remarks>本来はインスタンスメソッドになるべき.</remarks>
	/// <param name="json">JsonData.</param>
	/// <param name="key">Key or Index.</param>
	/// <param name="def">値がNullの場合の既定値</param>
	/// <param name="err">パースに失敗するか、JsonDataからintが取り出せない場合の値</param>
	/// <returns>取り出した値</returns>
	public static bool GetBoolInt(this JsonData json, string key, bool def = false, bool err = false)
	{
		if (json.Contains (key) == false)
			return def;
		
		try
		{
			// Only exactly 1 is true, so 2 or -1 give false. A JSON true prints as "True", fails
			// to parse and gives err.
			return(int.Parse(json[key].ToString()) == 1);
		}
		catch
		{
			return err;
		}
	}

	/// <summary>
	/// Jsonデータから指定されたキーの値を、boolとして取り出す.
	/// </summary>
	/// <remarks>本来はインスタンスメソッドになるべき.</remarks>
	/// <param name="json">JsonData.</param>
	/// <param name="key">Key or Index.</param>
	/// <param name="def">値がNullの場合の既定値</param>
	/// <param name="err">JsonDataからboolが取り出せない場合の値</param>
	/// <returns>取り出した値</returns>
	public static bool GetBoolean(this JsonData json, string key, bool def = false, bool err = false)
	{
		if (json.Contains (key) == false || json[key] == null)
		{
			return def;
		}
		
		// Only real JSON booleans are accepted. The number 1 or the string "true" gives err.
		if (json [key].IsBoolean) 
		{
			return (bool)json [key];
		} 
		else 
		{
			return err;
		}
	}
}
