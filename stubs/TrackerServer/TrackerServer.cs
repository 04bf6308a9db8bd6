// Stand-in for the app's web service (nizainar_push.php, nizainar_get.php) and for the static map
// servers, none of which can be reached here. It listens as the HTTP proxy that the app's WWW_PROXY
// names, so each request arrives with the code's own URL. The map renderer is not rebuilt: every
// map is a blank placeholder PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public class TrackerServer {
	public static Dictionary<string, (string agreenumber, string coodx, string coody, DateTime time)> positions = new();
	static readonly string secret = Environment.GetEnvironmentVariable("TRACKER_SECRET") ?? "YOUR_SECRET_CODE";
	static readonly byte[] blankMap = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

	public static TcpListener Start(int port) {
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(() => { while (true) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();
		return listener;
	}

	static void Serve(TcpClient client) {
		using (client) {
			var stream = client.GetStream();
			var reader = new StreamReader(stream);
			string request = reader.ReadLine();
			if (request == null) return;
			while (!string.IsNullOrEmpty(reader.ReadLine())) { }
			string url = request.Split(' ')[1];
			Console.WriteLine(url);
			var (status, body) = Answer(url);
			stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
			stream.Write(body);
		}
	}

	// The check is made over the values as they were sent, before any unescaping.
	static (string, byte[]) Answer(string url) {
		string path = new Uri(url).AbsolutePath;
		var query = url.Split('?', 2).Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
		string Value(string key) => query.GetValueOrDefault(key, "");
		string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
		string text;
		if (path == "/maps/api/staticmap" || path == "/staticmap.php") {
			return ("200 OK", blankMap);
		} else if (path == "/unitygames/nizainar_push.php") {
			if (Value("check") != Md5(Value("mynumber") + Value("coodx") + Value("coody") + Value("agreenumber") + secret)) {
				text = "check refused\n1\n";
			} else {
				positions[Value("mynumber")] = (Value("agreenumber"), Value("coodx"), Value("coody"), DateTime.Now);
				text = "position kept\n0\n";
			}
		} else if (path == "/unitygames/nizainar_get.php") {
			if (Value("check") != Md5(Value("mynumber") + Value("agreenumber") + secret)) {
				text = "check refused\n1\n";
			} else if (positions.TryGetValue(Value("agreenumber"), out var p) && p.agreenumber == Value("mynumber")) {
				text = "position found\n0\n" + p.coodx + "\n" + p.coody + "\n" + p.time.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
			} else {
				text = "no position shared with you\n1\n";
			}
		} else {
			return ("404 Not Found", Encoding.UTF8.GetBytes("not found\n"));
		}
		return ("200 OK", Encoding.UTF8.GetBytes(text));
	}

	public static void Main(string[] args) {
		Start(int.Parse(args[0]));
		Console.WriteLine("listening on 127.0.0.1:" + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}
}
