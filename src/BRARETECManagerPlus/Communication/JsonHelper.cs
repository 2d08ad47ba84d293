/*
 * Turns a JSON string into T with DataContractJsonSerializer, reading the UTF-8 bytes and filling
 * members marked [DataMember], such as MenuInfo or NotificationInfo.
 */
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

namespace Garlatix.BRARETECManagerPlus.Communication
{
	public static class JsonHelper
	{
		public static T Deserialize<T>(string message)
		{
			using (var input = new MemoryStream(Encoding.UTF8.GetBytes(message)))
			{
				var serializer = new DataContractJsonSerializer(typeof(T));
				return (T)serializer.ReadObject(input);
			}
		}
	}
}
