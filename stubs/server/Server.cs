// Stand-in for the company's server (not the real one): the HTTP API under /Braretec, the UDP
// search answer on port 60002 and the "Control" SignalR hub at /signalr, from ServerData.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
	public class Server : IDisposable
	{
		public const int SearchPort = 60002;

		private readonly ServerData _data;
		private readonly string _address;
		private readonly int _httpPort;
		private readonly string _name;
		private readonly bool _https;
		private readonly HttpListener _listener = new HttpListener();
		private readonly UdpClient _udp;
		private readonly HubEndpoint _hub = new HubEndpoint();
		private readonly ConcurrentDictionary<string, ConcurrentQueue<Notification>> _events = new ConcurrentDictionary<string, ConcurrentQueue<Notification>>();

		/// <summary>
		/// Serves HTTP on the announced address and port, and answers searches on udpBind.
		/// </summary>
		public Server(ServerData data, string address, int httpPort, string name, bool https, IPAddress udpBind)
		{
			_data = data;
			_address = address;
			_httpPort = httpPort;
			_name = name;
			_https = https;
			_listener.Prefixes.Add(string.Format("http://{0}:{1}/", address, httpPort));
			_udp = new UdpClient(new IPEndPoint(udpBind, SearchPort));
		}

		public void Start()
		{
			_listener.Start();
			new Thread(ListenHttp) { IsBackground = true }.Start();
			new Thread(ListenSearch) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			_udp.Close();
			_hub.CloseAll();
			_listener.Close();
		}

		private void ListenHttp()
		{
			try {
				while (true) {
					var context = _listener.GetContext();
					ThreadPool.QueueUserWorkItem(_ => Handle(context));
				}
			} catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) {
				// Stopped.
			}
		}

		private void ListenSearch()
		{
			try {
				while (true) {
					var remote = new IPEndPoint(IPAddress.Any, 0);
					var packet = _udp.Receive(ref remote);
					// Magic 0xd1f0, then the Search command (1) at offset 4; anything else is ignored.
					if (packet.Length >= 8 && packet[0] == 0xd1 && packet[1] == 0xf0 && packet[4] == 0 && packet[5] == 1) {
						var answer = CreateSearchResponse();
						_udp.Send(answer, answer.Length, remote);
					}
				}
			} catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
				// Stopped.
			}
		}

		/// <summary>
		/// Header: magic, version 1, reserved, SearchResponse (0x8001), payload length. Payload:
		/// capability (1 http, 2 https), IPv4 address, HTTP port, the name and a NUL.
		/// </summary>
		private byte[] CreateSearchResponse()
		{
			var payload = new List<byte> { 0, 0, 0, (byte)(_https ? 2 : 1) };
			payload.AddRange(IPAddress.Parse(_address).GetAddressBytes());
			payload.Add((byte)(_httpPort >> 8));
			payload.Add((byte)_httpPort);
			payload.AddRange(Encoding.UTF8.GetBytes(_name ?? ""));
			payload.Add(0);

			var packet = new List<byte> { 0xd1, 0xf0, 1, 0, 0x80, 1, (byte)(payload.Count >> 8), (byte)payload.Count };
			packet.AddRange(payload);
			return packet.ToArray();
		}

		private void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			var query = request.QueryString;
			var path = request.Url.AbsolutePath;
			try {
				if (path.StartsWith("/signalr/", StringComparison.OrdinalIgnoreCase)) {
					_hub.Handle(context, path.Substring("/signalr/".Length));
					return;
				}
				switch (path) {
				case "/Braretec/api/Auth":
					Write(context.Response, _data.IsUser(query["UserId"], query["Password"]) ? "true" : "false");
					break;
				case "/Braretec/api/Menu":
					Write(context.Response, Json.Write(_data.Menu));
					break;
				case "/Braretec/api/Events":
					var queue = _events.GetOrAdd(query["userId"] ?? "", _ => new ConcurrentQueue<Notification>());
					if (request.HttpMethod == "POST") {
						queue.Enqueue(new Notification { Url = query["url"], Message = query["message"] });
						Write(context.Response, "true");
						break;
					}
					var list = new List<Notification>();
					while (queue.TryDequeue(out var item)) {
						list.Add(item);
					}
					Write(context.Response, list.Count == 0 ? "null" : Json.Write(list));
					break;
				case "/Braretec/User/AutoLogin":
					if (_data.IsUser(query["UserId"], query["Password"])) {
						context.Response.Redirect(query["ReturnUrl"] ?? "/Braretec/");
						context.Response.Close();
					} else {
						context.Response.StatusCode = 403;
						Write(context.Response, "<html><body>The user ID or the password is wrong.</body></html>", "text/html");
					}
					break;
				default:
					context.Response.StatusCode = path.StartsWith("/Braretec", StringComparison.Ordinal) ? 200 : 404;
					Write(context.Response, "<html><body>" + WebUtility.HtmlEncode(path) + "</body></html>", "text/html");
					break;
				}
			} catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) {
				// The client went away.
			}
		}

		public static void Write(HttpListenerResponse response, string text, string contentType = "application/json")
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			response.ContentType = contentType + "; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
	}
}
