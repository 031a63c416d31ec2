// Stand-in for UnityEngine.WWW (Unity engine): a real HTTP GET in the background (HttpClient via the environment's http_proxy, 10 s timeout).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();
		volatile bool done;
		string failure;
		byte[] data = new byte[0];

		public WWW(string url)
		{
			Task.Run(() => Fetch(url));
		}

		public bool isDone { get { return done; } }
		/// <summary>
		/// Progress jumps from 0 straight to 1 on completion in this stub, whereas Unity's WWW
		/// reports intermediate download progress.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? failure : null; } }
		public string text { get { return done ? new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd() : ""; } }

		async Task Fetch(string url)
		{
			try
			{
				// This stub abandons a request after ten seconds and reports "Request timeout" as
				// the error, whereas Unity's WWW imposes no such limit of its own.
				using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
				using (HttpResponseMessage resp = await Client(url).GetAsync(url, cts.Token))
				{
					data = await resp.Content.ReadAsByteArrayAsync(cts.Token);
					if (!resp.IsSuccessStatusCode) failure = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (OperationCanceledException) { failure = "Request timeout"; }
			catch (Exception ex) { failure = ex.InnerException != null ? ex.InnerException.Message : ex.Message; }
			finally { done = true; }
		}

		// one client per proxy setting, read from the environment at each request (tests may point it at the server stand-in)
		static HttpClient Client(string url)
		{
			bool https = url.StartsWith("https:", StringComparison.OrdinalIgnoreCase);
			string proxy = https
				? Environment.GetEnvironmentVariable("https_proxy") ?? Environment.GetEnvironmentVariable("HTTPS_PROXY")
				: Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
			proxy = proxy ?? "";
			lock (clients)
			{
				HttpClient c;
				if (!clients.TryGetValue(proxy, out c))
				{
					HttpClientHandler h = new HttpClientHandler();
					h.UseProxy = proxy != "";
					if (proxy != "") h.Proxy = new WebProxy(proxy);
					c = new HttpClient(h);
					c.Timeout = TimeSpan.FromSeconds(10);
					clients[proxy] = c;
				}
				return c;
			}
		}
	}
}
