/*
 * Holds one SignalR hub connection and its proxy for a derived hub client. Connect creates the
 * connection, lets the subclass register its handlers in SetupCallback, and starts it in the
 * background. Disconnect has the subclass release those handlers, detaches the Closed handler,
 * then stops and disposes the connection. OnHubClosed therefore fires only for closes that do not
 * come from Disconnect.
 */
using System;
using Microsoft.AspNet.SignalR.Client;

namespace Garlatix.BRARETECManagerPlus.Hub
{
	public abstract class BaseHubClient : IDisposable
	{
		private string _hubName;
		private string _url;

		private HubConnection _connection;
		private IHubProxy _proxy;

		/// <summary>
		/// Called while the proxy is created and before Start, so handlers are in place before the
		/// first server message.
		/// </summary>
		protected abstract void SetupCallback(IHubProxy proxy);
		protected abstract void DisposeCallback();

		protected IHubProxy Proxy {
			get {
				return _proxy;
			}
		}

		public event EventHandler OnHubClosed;

		public BaseHubClient(string hubName, string url)
		{
			_hubName = hubName;
			_url = url;
		}

		public void Dispose()
		{
			Disconnect();
		}

		private (HubConnection connection, IHubProxy proxy) CreateHubConnection(string url)
		{
			var connection = new HubConnection(url);
			connection.Closed += OnConnectionClosed;
			var proxy = connection.CreateHubProxy(_hubName);
			SetupCallback(proxy);

			return (connection, proxy);
		}

		/// <summary>
		/// Returns false if a connection already exists or setup threw; true only means the start
		/// was issued, not that it succeeded.
		/// </summary>
		protected bool Connect(Action onConnected)
		{
			if (_connection != null) {
				return false;
			}

			try {
				DebugLog.Output("Connect to {0}", _url); 

				var (connection, proxy) = CreateHubConnection(_url);
				_connection = connection;
				_proxy = proxy;

				// Start runs asynchronously; onConnected is invoked when the start task succeeds.
				// A failed start is logged and the connection is cleared.
				_connection.Start().ContinueWith(task => {
					if (task.IsFaulted) {
						DebugLog.Output("Connect to {0} failed : {1}", _url, task.Exception.GetBaseException().Message);
						Disconnect();
						return;
					}
					DebugLog.Output("On Connected to {0}", _url);
					onConnected?.Invoke();
				});

			} catch (Exception e) {
				DebugLog.Output(e.StackTrace);
				return false;
			}
			return true;
		}

		protected void Disconnect()
		{
			if (_connection != null) {
				DisposeCallback();
				_connection.Closed -= OnConnectionClosed;
				_connection.Stop();
				_connection.Dispose();
				_connection = null;
				_proxy = null;
			}
		}

		private void OnConnectionClosed()
		{
			DebugLog.Output("{0} : Connection closed", GetType());
			OnHubClosed?.Invoke(this, new EventArgs());
		}

	}
}
