using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Garlatix.BRARETECManagerPlus.Hub;

namespace Garlatix.BRARETECManagerPlus
{
	/// <summary>
	/// The object that the browser hands to the page script. The page passes its callbacks in as
	/// script function objects; they are called through IDispatch, on the thread that created
	/// this object.
	/// </summary>
	[ComVisible(true)]
	public class ScriptManager : IScriptManager, IDisposable
	{
		private readonly Action<string> _navigate;
		private readonly SynchronizationContext _context;
		private ControlHub _hub;
		private object _onDisconnected;
		private object _onCompleteAllDeviceUpdateRequest;

		/// <summary>
		/// navigate takes the main window to a return URL on the shown login's server.
		/// </summary>
		public ScriptManager(Action<string> navigate)
		{
			_navigate = navigate;
			_context = SynchronizationContext.Current;
		}

		public void WriteConsole(string output)
		{
			Console.WriteLine(output);
		}

		public void ConnectControlHub(string url, object callback)
		{
			_hub?.Dispose();
			_hub = ControlHub.CreateControlHub(url, () => Invoke(callback));
			if (_hub != null) {
				_hub.OnDevicesUpdated += (s, e) => Invoke(_onCompleteAllDeviceUpdateRequest);
				_hub.OnHubClosed += (s, e) => Invoke(_onDisconnected);
			}
		}

		public void SetOnDisconnected(object callback)
		{
			_onDisconnected = callback;
		}

		public void SetOnCompleteAllDeviceUpdateRequest(object callback)
		{
			_onCompleteAllDeviceUpdateRequest = callback;
		}

		public void AllDeviceUpdate(object callback)
		{
			_hub?.AllDeviceUpdate();
			Invoke(callback);
		}

		public void LocationReload(string url)
		{
			_navigate(url);
		}

		/// <summary>
		/// Calls the default member (DISPID 0) of the callback, as a script function object is
		/// called.
		/// </summary>
		private void Invoke(object callback)
		{
			if (callback == null) {
				return;
			}
			SendOrPostCallback call = state => callback.GetType().InvokeMember("", BindingFlags.InvokeMethod, null, callback, null);
			if (_context != null) {
				_context.Post(call, null);
			} else {
				call(null);
			}
		}

		public void Dispose()
		{
			_hub?.Dispose();
			_hub = null;
		}
	}
}
