// Stand-in for the Unity engine: WWW and WWWForm, real HTTP GET and form POST (through http_proxy when set) and file:// reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public byte[] data
		{
			get
			{
				var parts = new List<string>();
				foreach (var f in fields) parts.Add(WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value));
				return Encoding.UTF8.GetBytes(string.Join("&", parts));
			}
		}
	}

	public sealed class WWW : IDisposable
	{
		// HttpClient's own proxy setting skips loopback; this one sends every plain-http request through http_proxy.
		sealed class EnvProxy : IWebProxy
		{
			readonly Uri proxy;
			public EnvProxy(Uri proxy) { this.proxy = proxy; }
			public ICredentials Credentials { get; set; }
			public Uri GetProxy(Uri destination) { return proxy; }
			public bool IsBypassed(Uri host) { return host.Scheme != "http"; }
		}

		static HttpClient client;
		static string clientProxy;
		// Made anew when the http_proxy setting changes.
		static HttpClient Client
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
				if (client != null && p == clientProxy) return client;
				clientProxy = p;
				var handler = new HttpClientHandler { UseCookies = false };
				if (!string.IsNullOrEmpty(p))
				{
					if (!p.Contains("://")) p = "http://" + p;
					handler.Proxy = new EnvProxy(new Uri(p));
					handler.UseProxy = true;
				}
				return client = new HttpClient(handler);
			}
		}

		readonly string address;
		volatile bool done;
		string err;
		byte[] body = new byte[0];

		public WWW(string url) : this(url, (WWWForm) null) { }
		public WWW(string url, WWWForm form)
		{
			address = url;
			Task.Run(() => Fetch(form));
		}

		public string url { get { return address; } }
		public bool isDone { get { return done; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? body : new byte[0]; } }
		public string data
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		public Texture2D texture { get { return Texture2D.FromImage(bytes); } }
		public AssetBundle assetBundle { get { return done && err == null ? new AssetBundle(bytes) : null; } }

		/// <summary>
		/// Does nothing in this stub, so a fetch still running goes on to its end; Unity's Dispose
		/// aborts a request in progress.
		/// </summary>
		public void Dispose() { }

		async Task Fetch(WWWForm form)
		{
			try
			{
				if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = new Uri(address).LocalPath;
					if (File.Exists(path)) body = File.ReadAllBytes(path);
					else err = "Couldn't open file " + path;
					return;
				}
				HttpResponseMessage reply;
				if (form == null) reply = await Client.GetAsync(address);
				else
				{
					var content = new ByteArrayContent(form.data);
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
					reply = await Client.PostAsync(address, content);
				}
				body = await reply.Content.ReadAsByteArrayAsync();
				if (!reply.IsSuccessStatusCode) err = (int) reply.StatusCode + " " + reply.ReasonPhrase;
			}
			catch (Exception e)
			{
				err = (e.InnerException ?? e).Message;
			}
			finally
			{
				done = true;
			}
		}

		// Unity's rules: space as +, printable ASCII as is except the reserved marks, the rest %XX of its UTF-8 bytes.
		const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

		public static string EscapeURL(string s)
		{
			var sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ') sb.Append('+');
				else if (b < 32 || b > 126 || Forbidden.IndexOf((char) b) >= 0) sb.Append('%').Append(b.ToString("X2"));
				else sb.Append((char) b);
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s)
		{
			var bytes = new List<byte>();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '+') bytes.Add((byte) ' ');
				else if (c == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
				{
					bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 2;
				}
				else bytes.AddRange(Encoding.UTF8.GetBytes(c.ToString()));
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}
	}
}
