/*
 * Parses a search-response payload into a device's address, port, secure flag and optional name.
 * The payload holds a 4-byte capability word, a 4-byte IPv4 address, a 2-byte port, then a
 * zero-terminated UTF-8 name; payloads under 10 bytes give null.
 */
using System.Net;
using System.Text;

namespace Garlatix.BRARETECManagerPlus.Communication
{
	public class MspSearchData
	{
		public string IPAddress { get; private set; }
		public int PortNumber { get; private set; }
		public bool UseSecure { get; private set; }
		public string Name { get; private set; }

		private MspSearchData()
		{
		}

		private enum Capabilites: int {
			UseHttp = 0x0001,
			UseHttps= 0x0002,
		};

		public static MspSearchData AnalyzeData(byte[] data)
		{
			if (data == null || data.Length < 10) {
				return null;
			}

			var capablity = data.ToUInt32(0, true);
			var ip = data.ToUInt32(4, false);
			var port = data.ToUInt16(8, true);

			string name = null;
			if (data.Length > 10) {
				// search terminate character.
				for (var index = 10; index < data.Length; index ++) {
                    if (data[index] == 0) {
                        // A zero at offset 10, or no zero at all, leaves Name null.
                        if (index > 10) {
                            name = Encoding.UTF8.GetString(data, 10, index - 10);
						}
						break;
					}
				}
			}
	
			// UseSecure is true only when the capability word is exactly 2; a value of 3 counts as
			// not secure.
			return new MspSearchData() {
				IPAddress = new IPAddress(ip).ToString(),
				PortNumber = port,
				UseSecure = (capablity == (uint)Capabilites.UseHttps),
				Name = name
			};

		}
	}
}
