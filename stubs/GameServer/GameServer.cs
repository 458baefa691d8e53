// Stand-in for the game server (not rebuilt): an HttpListener on 127.0.0.1 on a free port. It decodes each
// request as NetworkRequest encodes it (key = hex IV + "-" + MD5, dat = Blowfish CBC of MD5 + query), checks the
// MD5, prints the API with its parameters and answers from the file <data folder>/<api>.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

public class GameServer : IDisposable
{
	/// <summary>The host the client signs its requests for.</summary>
	public const string API_HOST = "https://api.game.example/";

	public class Request
	{
		public string Method;
		public string Api;
		/// <summary>The decrypted dat: MD5 followed by the query.</summary>
		public string Plain;
		public Dictionary<string, string> Params;
	}

	readonly HttpListener listener = new HttpListener();
	readonly List<Request> requests = new List<Request>();

	/// <summary>Where the answers are read, at each request.</summary>
	public string DataFolder;
	public string Url { get; private set; }

	public GameServer(string dataFolder)
	{
		DataFolder = dataFolder;
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(Url);
		listener.Start();
		Task.Run(Serve);
	}

	public Request[] Requests { get { lock (requests) return requests.ToArray(); } }

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			try { Answer(context); }
			catch (Exception e) { Console.WriteLine("server: " + e.Message); context.Response.Abort(); }
		}
	}

	void Answer(HttpListenerContext context)
	{
		HttpListenerRequest http = context.Request;
		string api = http.Url.AbsolutePath.Trim('/');
		string dat = http.QueryString["dat"];
		if (http.HttpMethod == "POST")
		{
			using (var reader = new StreamReader(http.InputStream)) dat = HttpUtility.ParseQueryString(reader.ReadToEnd())["dat"];
		}
		Request request = new Request { Method = http.HttpMethod, Api = api };
		int result = Decode(request, http.QueryString["key"], dat);
		string body = "{\"_sys\":{\"result\":" + result + "}}";
		string file = Path.Combine(DataFolder, api + ".json");
		if (result == 1)
		{
			lock (requests) requests.Add(request);
			Console.WriteLine("server: " + request.Method + " " + api + " " + string.Join(", ", request.Params.Select(p => p.Key + "=" + p.Value)));
			if (!File.Exists(file))
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			body = File.ReadAllText(file);
		}
		byte[] bytes = Encoding.UTF8.GetBytes(body);
		context.Response.ContentType = "application/json; charset=utf-8";
		context.Response.Close(bytes, false);
	}

	/// <summary>1 when the request decodes and its MD5 holds, else the server's error code.</summary>
	static int Decode(Request request, string key, string dat)
	{
		string[] header = (key ?? string.Empty).Split('-');
		if (header.Length != 2 || header[0].Length != 16) return -2;
		byte[] cipher;
		try { cipher = Convert.FromBase64String(dat.Replace('-', '+').Replace('_', '/').Replace('.', '=')); }
		catch (Exception) { return -7; }
		var blowFish = new BlowFishCS.BlowFish(Config.API.BLOWFISH);
		blowFish.SetIV(Convert.FromHexString(header[0]));
		request.Plain = Encoding.UTF8.GetString(blowFish.Decrypt_CBC(cipher)).TrimEnd('\0');
		if (request.Plain.Length < 32 || request.Plain.Substring(0, 32) != header[1]) return -3;
		string query = request.Plain.Substring(32);
		if (Md5(request.Method + API_HOST + request.Api + query) != header[1]) return -9;
		request.Params = query.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))
			.ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]));
		return 1;
	}

	static string Md5(string text)
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLower();
	}

	public void Dispose()
	{
		listener.Close();
	}
}
