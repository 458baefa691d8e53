/*
 * Keeps string settings in a static dictionary mirrored to UserPrefs.json in the app's files
 * folder. begin replaces the dictionary with the file's contents, and setString changes memory
 * only. commit writes every value back, so changes made without commit are lost at the next begin.
 */
using System.Collections.Generic;
using System.IO;
using LitJson;

/// <summary>
/// 端末に保存する設定値. begin()で読み込み、commit()で書き込む.
/// </summary>
public static class UserPrefs
{
	private const string FILE_NAME = "UserPrefs.json";

	private static Dictionary<string, string> values = new Dictionary<string, string>();

	private static string path {
		get { return Path.Combine(Util.getFilesPath(), FILE_NAME); }
	}

	public static void begin()
	{
		values = new Dictionary<string, string>();
		if (File.Exists(path)) {
			JsonData json = JsonMapper.ToObject(File.ReadAllText(path));
			foreach (string key in json.Keys) {
				values[key] = (string)json[key];
			}
		}
	}

	public static string getString(string key, string def)
	{
		string value;
		return values.TryGetValue(key, out value) ? value : def;
	}

	public static void setString(string key, string value)
	{
		values[key] = value;
	}

	public static void commit()
	{
		File.WriteAllText(path, JsonMapper.ToJson(values));
	}
}
