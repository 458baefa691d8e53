// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient. The environment variable GAME_API_URL
// (for example http://127.0.0.1:5000/) points the code's https://api.game.example/ at a server on this machine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
	}

	public class WWW : IDisposable
	{
		const string API_HOST = "https://api.game.example/";
		static readonly HttpClient client = new HttpClient();
		readonly Task task;
		byte[] m_Bytes;
		string m_Error;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			string target = Environment.GetEnvironmentVariable("GAME_API_URL");
			if (!string.IsNullOrEmpty(target) && url.StartsWith(API_HOST)) url = target + url.Substring(API_HOST.Length);
			task = Fetch(url, form);
		}

		async Task Fetch(string url, WWWForm form)
		{
			try
			{
				HttpResponseMessage response = form == null
					? await client.GetAsync(url)
					: await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
				m_Bytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone ? m_Bytes : null; } }
		public string text { get { return bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes); } }

		/// <summary>
		/// Does nothing, so the request keeps running; Unity's Dispose aborts it.
		/// </summary>
		public void Dispose() { }

		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
	}
}
