// Stand-in for the game's web server (game.example and www.studio.example): the news line and the online hiscore tables, served to the game as an HTTP proxy on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;

/// <summary>
/// Serves the game's news line and hiscore tables over loopback. Each accepted connection is
/// handled on a thread-pool worker, which reads one GET request line and its headers, answers a
/// news or hiscore query, and closes. Three tables, keyed 1 to 3, are seeded with three rows each
/// and then extended from the optional tab-separated store file. A get returns a table as XML
/// sorted by descending score and then ascending timecode, and a submit adds a row under a lock and
/// appends it to the store file.
/// </summary>
public static class GameServer
{
	public const string News = "Heckabomb news: the game server is online";

	class Row
	{
		public string a, name;
		public int primary;
		public long timecode;
	}

	static readonly Dictionary<int, List<Row>> tables = new Dictionary<int, List<Row>>();
	static readonly object gate = new object();
	static string storePath;

	static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
		storePath = args.Length > 1 ? args[1] : null;
		for (int tk = 1; tk <= 3; tk++)
		{
			tables[tk] = new List<Row>();
		}
		Seed();
		Load();
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.CancelKeyPress += (sender, e) =>
		{
			e.Cancel = true;
			listener.Stop();
		};
		Console.WriteLine("GameServer: listening on 127.0.0.1:" + port + (storePath != null ? ", scores kept in " + storePath : ""));
		while (true)
		{
			TcpClient client;
			try
			{
				client = listener.AcceptTcpClient();
			}
			catch (Exception)
			{
				break;
			}
			ThreadPool.QueueUserWorkItem(_ => Serve(client));
		}
		Console.WriteLine("GameServer: stopped");
		return 0;
	}

	static void Seed()
	{
		string[] names = { "ACE", "MAVERICK", "ROOKIE" };
		for (int tk = 1; tk <= 3; tk++)
		{
			for (int i = 0; i < names.Length; i++)
			{
				tables[tk].Add(new Row { a = "server-" + (i + 1), name = names[i], primary = (3 - i) * 10000 * tk, timecode = 1400000000 + i });
			}
		}
	}

	static void Load()
	{
		if (storePath == null || !File.Exists(storePath))
		{
			return;
		}
		foreach (string line in File.ReadAllLines(storePath))
		{
			string[] f = line.Split('\t');
			int tk, primary;
			long timecode;
			if (f.Length == 5 && int.TryParse(f[0], out tk) && tables.ContainsKey(tk) && int.TryParse(f[3], out primary) && long.TryParse(f[4], out timecode))
			{
				tables[tk].Add(new Row { a = Uri.UnescapeDataString(f[1]), name = Uri.UnescapeDataString(f[2]), primary = primary, timecode = timecode });
			}
		}
	}

	static void Serve(TcpClient client)
	{
		using (client)
		{
			string line = "?";
			int status = 404;
			string body = "Not Found", type = "text/plain";
			try
			{
				client.ReceiveTimeout = 5000;
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				line = reader.ReadLine() ?? "";
				string host = null, header;
				while (!string.IsNullOrEmpty(header = reader.ReadLine()))
				{
					if (header.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
					{
						host = header.Substring(5).Trim();
					}
				}
				string[] parts = line.Split(' ');
				Uri uri;
				if (parts.Length == 3 && parts[0] == "GET" && Uri.TryCreate(parts[1].StartsWith("/") ? "http://" + host + parts[1] : parts[1], UriKind.Absolute, out uri))
				{
					Answer(uri, ref status, ref body, ref type);
				}
				byte[] content = Encoding.UTF8.GetBytes(body);
				string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: " + type + "; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
				byte[] headBytes = Encoding.ASCII.GetBytes(head);
				stream.Write(headBytes, 0, headBytes.Length);
				stream.Write(content, 0, content.Length);
				stream.Flush();
			}
			catch (Exception e)
			{
				status = 0;
				body = e.GetType().Name + ": " + e.Message;
			}
			Console.WriteLine("GameServer: " + line + " -> " + (status == 0 ? body : status.ToString()));
		}
	}

	static void Answer(Uri uri, ref int status, ref string body, ref string type)
	{
		string host = uri.Host.ToLowerInvariant();
		if (host != "game.example" && host != "www.studio.example")
		{
			return;
		}
		if (uri.AbsolutePath == "/heckabomb.txt")
		{
			status = 200;
			body = News;
			return;
		}
		if (host != "game.example" || uri.AbsolutePath != "/hs.php")
		{
			return;
		}
		NameValueCollection q = HttpUtility.ParseQueryString(uri.Query);
		int tk;
		if (!int.TryParse(q["tk"], out tk) || !tables.ContainsKey(tk))
		{
			return;
		}
		if (q["op"] == "g")
		{
			StringBuilder sb = new StringBuilder("<hiscores>");
			lock (gate)
			{
				List<Row> rows = new List<Row>(tables[tk]);
				rows.Sort((x, y) => x.primary != y.primary ? y.primary.CompareTo(x.primary) : x.timecode.CompareTo(y.timecode));
				foreach (Row r in rows)
				{
					sb.Append("<score a=\"" + SecurityElement.Escape(r.a) + "\" name=\"" + SecurityElement.Escape(r.name) + "\" primary=\"" + r.primary + "\" timecode=\"" + r.timecode + "\"/>");
				}
			}
			status = 200;
			body = sb.Append("</hiscores>").ToString();
			type = "text/xml";
			return;
		}
		int primary;
		long timecode;
		if (q["op"] == "s" && !string.IsNullOrEmpty(q["a"]) && q["name"] != null && int.TryParse(q["primary"], out primary) && long.TryParse(q["timecode"], out timecode))
		{
			Row row = new Row { a = q["a"], name = q["name"], primary = primary, timecode = timecode };
			lock (gate)
			{
				tables[tk].Add(row);
				if (storePath != null)
				{
					File.AppendAllText(storePath, tk + "\t" + Uri.EscapeDataString(row.a) + "\t" + Uri.EscapeDataString(row.name) + "\t" + row.primary + "\t" + row.timecode + "\n");
				}
			}
			status = 200;
			body = "OK";
		}
	}
}
