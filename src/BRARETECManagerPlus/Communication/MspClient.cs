/*
 * Discovers devices with a small binary UDP protocol on port 60002. RequestSearch sends a Search
 * packet to each given or broadcast address, and the first send starts a background loop that
 * blocks on Receive. The loop checks each datagram's header and raises OnSearchReceived with the
 * MspSearchData parsed from a SearchResponse. Dispose cancels the loop's token and closes the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Garlatix.BRARETECManagerPlus.Communication
{
	public delegate void OnMspDataReceiveEventHandler<TMspData>(TMspData data);

	public class MspClient : IDisposable
	{
		private const int PortNumber = 60002;
		private const ushort MagicNumber = 0xd1f0;     //!< Magic number.
		private const byte ProtocolVersion = 0x01;      //!< Protocol version.

		private UdpClient _client;
		private Task _receiveTask;
		private CancellationTokenSource _cancelTokenSource;


		public event OnMspDataReceiveEventHandler<MspSearchData> OnSearchReceived;

		public MspClient()
		{
			_client = new UdpClient() { EnableBroadcast = true };
		}


		/// <summary>
		/// The header fields must line up with what AnalyzeReceiveData reads: magic at offset 0,
		/// command at 4, payload length at 6, payload from 8. A Search without data is header only,
		/// with length 0.
		/// </summary>
		private byte[] CreatePacket(MspCommand command, byte[] data)
		{
			var builder = new ByteArrayBuilder(true)
				.SetValue(MagicNumber)
				.SetValue(ProtocolVersion)
				.SetValue((byte)0)
				.SetValue((ushort)command)
                .SetValue((ushort)(data?.Length ?? 0));

			if (data != null) {
				builder.SetValue(data);
			}
			return builder.Bytes;
		}

		private void AnalyzeReceiveData(byte[] receiveData)
		{
			// Datagrams shorter than the 8-byte header are dropped without notice.
			if (receiveData.Length < 8) {
				return;
			}

			var magicNumber = receiveData.ToUInt16(0, true);
			if (magicNumber != MagicNumber) {
				return;
			}

			MspCommand command;
			// Command codes that are not MspCommand values are ignored.
			if (!receiveData.ToUInt16(4, true).TryParseToEnum(out command)) {
				return;
			}

			var size = receiveData.ToUInt16(6, true);

			byte[] data = null;
			// With a length field of 0 the payload stays null, and MspSearchData.AnalyzeData then
			// returns null, so no event is raised.
			if (size > 0) {
				data = receiveData.SubArray(size, 8);
			}

			if (command == MspCommand.SearchResponse) {
				var mspData = MspSearchData.AnalyzeData(data);
				if (mspData != null) {
					this.OnSearchReceived?.Invoke(mspData);
				}
			}
		}

		/// <summary>
		/// Runs until the token is cancelled or Receive throws; any exception ends the loop instead
		/// of retrying.
		/// </summary>
		private void ReceiveTask(CancellationToken token)
		{
			while (true) {
				
				if (token.IsCancellationRequested) {
					token.ThrowIfCancellationRequested();
					break;
				}

				try {
					IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
					var receiveData = _client.Receive(ref remote);
					AnalyzeReceiveData(receiveData);
				} catch (TaskCanceledException ex) {
					Console.WriteLine("SxsmpService Receive Error : {0}", ex.Message);
					break;
				} catch (Exception ex) {
					Console.WriteLine("SxsmpService Receive Error : {0}", ex.Message);
					break;
				}
			}
		}

		private Task StartReceiveTask()
		{	
			_cancelTokenSource = new CancellationTokenSource();
			var token = _cancelTokenSource.Token;
			// The continuation runs however the loop ended and clears _receiveTask, so the next
			// SendCommand starts a new receive loop.
			return Task.Factory.StartNew(() => ReceiveTask(token), _cancelTokenSource.Token).ContinueWith((t) => {
				Console.WriteLine("ReceiveTask Canceled");
				_receiveTask = null;
				return false;
			});
		}

		private void SendCommand(string address, byte[] data)
		{
			_client.Send(data, data.Length, address, PortNumber);
			if (_receiveTask == null) {
				_receiveTask = StartReceiveTask();
			}
		}

		public void Dispose()
		{
			if (_receiveTask != null) {
				_cancelTokenSource.Cancel();
				_cancelTokenSource = null;
				_receiveTask = null;
			}

			_client.Close();
			_client = null;
		}

		/// <summary>
		/// Returns false as soon as one send throws; the addresses after it are not tried.
		/// </summary>
		public bool RequestSearch(List<string> addressList = null)
		{
			var searchList = addressList ?? NetworkHelper.GetBroadcastList();
			var commandData = CreatePacket(MspCommand.Search, null);
			try {
				foreach (var address in searchList) {
					SendCommand(address, commandData);
				}
			} catch (Exception e) {
				DebugLog.Output("RequestSearch Fail : {0}", e.Message);
				return false;
			}
			return true;
		}


		/// <summary>
		/// A response sets bit 0x8000 on its request code: Search (1) becomes SearchResponse
		/// (0x8001).
		/// </summary>
		private enum MspCommand : ushort {
			Unknwon = 0,

			Search = 1,

			ResponseBit = 0x8000,
			SearchResponse = Search | ResponseBit,
		};
	}
}
