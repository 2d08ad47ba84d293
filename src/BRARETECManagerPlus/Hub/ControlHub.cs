/*
 * Connects to the hub named Control and turns the server's OnCompleteAllDeviceUpdateRequest
 * message into the OnDevicesUpdated event. CreateControlHub returns null for an empty URL or when
 * Connect refuses, and AllDeviceUpdate does nothing while no proxy exists.
 */
using Microsoft.AspNet.SignalR.Client;

namespace Garlatix.BRARETECManagerPlus.Hub
{
	public class ControlHub : BaseHubClient
	{
		private System.IDisposable _onCompleteAllDeviceUpdateRequest;

		public event System.EventHandler OnDevicesUpdated;

		private ControlHub(string url)
			: base("Control", url)
		{
		}

		public static ControlHub CreateControlHub(string url, System.Action onConnected)
		{
			if (string.IsNullOrEmpty(url)) {
				return null;
			}

			var client = new ControlHub(url);
			if (!client.Connect(onConnected)) {
				client.Dispose();
				return null;
			}
			return client;
		}

		protected override void SetupCallback(IHubProxy proxy)
		{
			// Disconnect calls DisposeCallback before stopping the connection, and that is where
			// this subscription is disposed.
			_onCompleteAllDeviceUpdateRequest = OnCompleteAllDeviceUpdateRequest(proxy);
		}

		private System.IDisposable OnCompleteAllDeviceUpdateRequest(IHubProxy proxy)
		{
			System.Action onCompleteAction = () => {
				System.Console.WriteLine("ControlHub OnCompleteAllDeviceUpdateRequest");
				OnDevicesUpdated?.Invoke(this, new System.EventArgs());
			};
			
			return proxy.On("OnCompleteAllDeviceUpdateRequest", onCompleteAction);
		}

		public void AllDeviceUpdate()
		{
			System.Console.WriteLine("Call AllDeviceUpdate {0}", Proxy != null);
			Proxy?.Invoke("AllDeviceUpdate");
		}

		protected override void DisposeCallback()
		{
			_onCompleteAllDeviceUpdateRequest.Dispose();
			_onCompleteAllDeviceUpdateRequest = null;
		}

	}
}
