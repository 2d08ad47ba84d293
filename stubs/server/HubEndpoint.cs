// Stand-in for the company's server (not the real one): its "Control" hub, speaking the wire
// protocol of ASP.NET SignalR 2 at /signalr over server-sent events (negotiate, connect, start,
// send, abort), as Microsoft.AspNet.SignalR.Client 2.4.2 uses it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace StandIn
{
	public class HubEndpoint
	{
		private const string HubName = "Control";

		[DataContract]
		private class Invocation
		{
			[DataMember(Name = "H")] public string Hub { get; set; }
			[DataMember(Name = "M")] public string Method { get; set; }
			[DataMember(Name = "I")] public string Id { get; set; }
		}

		/// <summary>
		/// The open event streams, by connection token.
		/// </summary>
		private readonly ConcurrentDictionary<string, HttpListenerResponse> _streams = new ConcurrentDictionary<string, HttpListenerResponse>();
		private long _messageId;

		public void Handle(HttpListenerContext context, string action)
		{
			var query = context.Request.QueryString;
			var token = query["connectionToken"];
			switch (action) {
			// In SignalR, negotiate gives a ConnectionToken that differs from the ConnectionId and
			// a numeric KeepAliveTimeout. Here both are the same new GUID and KeepAliveTimeout is
			// null, so the client expects no keep-alive messages, and none are ever sent.
			case "negotiate":
				// A short disconnect timeout, so that a client gives up soon once the stand-in stops.
				Server.Write(context.Response, string.Format(
					"{{\"Url\":\"/signalr\",\"ConnectionToken\":{0},\"ConnectionId\":{0},\"KeepAliveTimeout\":null,\"DisconnectTimeout\":5.0,\"ConnectionTimeout\":110.0,\"TryWebSockets\":false,\"ProtocolVersion\":{1},\"TransportConnectTimeout\":5.0,\"LongPollDelay\":0.0}}",
					Json.Write(Guid.NewGuid().ToString()), Json.Write(query["clientProtocol"] ?? "")));
				break;
			case "connect":
			case "reconnect":
				// SignalR also serves the webSockets, longPolling and foreverFrame transports.
				// Here any transport but serverSentEvents gets a 400, and negotiate sets
				// TryWebSockets to false.
				if (query["transport"] != "serverSentEvents" || token == null) {
					context.Response.StatusCode = 400;
					Server.Write(context.Response, "\"Only serverSentEvents is served.\"");
					break;
				}
				var response = context.Response;
				response.ContentType = "text/event-stream";
				response.SendChunked = true;
				lock (response) {
					SendEvent(response, "initialized");
					if (action == "connect") {
						SendEvent(response, "{\"C\":\"" + Interlocked.Increment(ref _messageId) + "\",\"S\":1,\"M\":[]}");
					}
				}
				_streams[token] = response;
				break;
			case "start":
				Server.Write(context.Response, "{\"Response\":\"started\"}");
				break;
			case "send":
				string body;
				using (var reader = new StreamReader(context.Request.InputStream)) {
					body = reader.ReadToEnd();
				}
				var data = body.Split('&').Select(pair => pair.Split(new[] { '=' }, 2)).First(pair => pair[0] == "data");
				var invocation = Json.Read<Invocation>(WebUtility.UrlDecode(data[1]));
				if (string.Equals(invocation.Hub, HubName, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(invocation.Method, "AllDeviceUpdate", StringComparison.OrdinalIgnoreCase)) {
					Broadcast("OnCompleteAllDeviceUpdateRequest");
					Server.Write(context.Response, "{\"I\":" + Json.Write(invocation.Id) + "}");
				} else {
					Server.Write(context.Response, "{\"I\":" + Json.Write(invocation.Id) + ",\"E\":" + Json.Write("No method " + invocation.Method) + "}");
				}
				break;
			case "abort":
				Close(token);
				Server.Write(context.Response, "");
				break;
			default:
				context.Response.StatusCode = 404;
				Server.Write(context.Response, "null");
				break;
			}
		}

		/// <summary>
		/// Calls the method on the hub of every connected client.
		/// </summary>
		private void Broadcast(string method)
		{
			var message = "{\"C\":\"" + Interlocked.Increment(ref _messageId) + "\",\"M\":[{\"H\":\"" + HubName + "\",\"M\":\"" + method + "\",\"A\":[]}]}";
			foreach (var stream in _streams) {
				try {
					lock (stream.Value) {
						SendEvent(stream.Value, message);
					}
				} catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException) {
					Close(stream.Key);
				}
			}
		}

		private static void SendEvent(HttpListenerResponse response, string data)
		{
			var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.OutputStream.Flush();
		}

		private void Close(string token)
		{
			if (token != null && _streams.TryRemove(token, out var response)) {
				try {
					response.Close();
				} catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException) {
					// Already gone.
				}
			}
		}

		/// <summary>
		/// Ends every connection.
		/// </summary>
		public void CloseAll()
		{
			foreach (var token in _streams.Keys) {
				Close(token);
			}
		}
	}
}
