/*
 * Declares the methods the host exposes to script through COM; callbacks are typed object because
 * script functions arrive as COM objects.
 */
using System.Runtime.InteropServices;
using System.Windows;
using Garlatix.BRARETECManagerPlus.Hub;

namespace Garlatix.BRARETECManagerPlus
{
	[ComVisible(true)]
	public interface IScriptManager
	{
		void WriteConsole(string output);
		void ConnectControlHub(string url, object callback);
		void SetOnDisconnected(object callback);
		void SetOnCompleteAllDeviceUpdateRequest(object callback);
		void AllDeviceUpdate(object callback);
		void LocationReload(string url);
	}
}
