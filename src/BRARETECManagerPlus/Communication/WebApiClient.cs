/*
 * Calls the server's REST API through one shared HttpClient with a 5-second timeout that sends the
 * default culture as Accept-Language. Each public method builds its URL from
 * LoginData.CreateDefaultUrl with escaped user values, fetches the body through GetAsync, and
 * converts it. HTTP errors and timeouts become a null result rather than exceptions. The
 * DataContract classes give the JSON shapes that JsonHelper fills.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Garlatix.BRARETECManagerPlus.Communication
{
	public class WebApiClient
	{
		private const int TIMEOUT_MSEC = 5 * 1000;

		private static HttpClient _client;

		static WebApiClient()
		{
			try {
				_client = new HttpClient() {
					Timeout = TimeSpan.FromMilliseconds(TIMEOUT_MSEC)
				};
				// When DefaultThreadCurrentCulture is null this line throws, but _client is
				// already assigned, so requests are still sent, just without the header.
				_client.DefaultRequestHeaders.Add("Accept-Language", System.Globalization.CultureInfo.DefaultThreadCurrentCulture.Name);

			} catch (Exception e) {
				DebugLog.Output("WebApiClient : {0}", e.Message);
			}
		}

		/// <summary>
		/// Only HttpRequestException and TaskCanceledException, the latter raised when the 5-second
		/// Timeout runs out, become null; other exceptions reach the caller. method is filled with
		/// the caller's name for the log. Logging only the part before "?" keeps the Auth call's
		/// password out of the debug log.
		/// </summary>
		private async Task<string> GetAsync(string url, [CallerMemberName]string method = null)
		{
			try {
				DebugLog.Output("Calll API : {0}", url?.Split('?')[0]);
				return await _client.GetStringAsync(url);
			} catch (HttpRequestException e) {
				Console.WriteLine("\n例外発生!" + " of " + method);
				Exception message = e;
				while (message != null) {
					Console.WriteLine("例外メッセージ: {0} ", message.Message);
					message = message.InnerException;
				}
			} catch (TaskCanceledException e) {
				Console.WriteLine("\nタイムアウト!" + " of " + method);
				Console.WriteLine("例外メッセージ: {0} ", e.Message);
			}
			return null;
		}

		public async Task<List<MenuInfo>> GetMenuAsync(LoginData loginData)
		{
			if (loginData == null) {
				return null;
			}

			var url = string.Format("{0}/api/Menu?userId={1}", loginData.CreateDefaultUrl(), Uri.EscapeDataString(loginData.UserId ?? string.Empty));
			var json = await GetAsync(url);
			if (string.IsNullOrEmpty(json)) {
				return null;
			}
			Console.WriteLine(string.Format("GetMenu : {0}", json));
			return JsonHelper.Deserialize<List<MenuInfo>>(json);
		}

		public async Task<List<NotificationInfo>> GetNotificationAsync(LoginData loginData)
		{
			var host = System.Environment.MachineName;
			var url = string.Format("{0}/api/Events?userId={1}&host={2}", loginData.CreateDefaultUrl(), Uri.EscapeDataString(loginData.UserId ?? string.Empty), host);
			var json = await GetAsync(url);
			// The server may answer with the JSON literal null, which is handled like an empty
			// body.
			if (string.IsNullOrEmpty(json) || json == "null") {
				return null;
			}
			Console.WriteLine(string.Format("GetNotification : {0}", json));
			return JsonHelper.Deserialize<List<NotificationInfo>>(json);
		}

		public async Task<bool?> AuthUserAsync(LoginData loginData)
		{
			var url = string.Format("{0}/api/Auth?UserId={1}&Password={2}", loginData.CreateDefaultUrl(), Uri.EscapeDataString(loginData.UserId ?? string.Empty), Uri.EscapeDataString(loginData.Password ?? string.Empty));
			// Gives null when the request failed or the body does not parse as a boolean, so
			// callers can tell an error from a rejected login.
			return await GetAsync(url).ContinueWith((task) => {
				bool result;
				if (!bool.TryParse(task.Result, out result)) {
					return (bool?)null;
				}
				return (bool?)result;
			});
		}
	}

	[DataContract]
	public class MenuInfo
	{
		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public string ImageString { get; set; }

		[DataMember]
		public string Url { get; set; }
	}

	[DataContract]
	public class NotificationInfo
	{
		[DataMember]
		public string Url { get; set; }

		[DataMember]
		public string PostParameter { get; set; }

		[DataMember]
		public string Message { get; set; }
	}
}
