// Stand-in for the company's server (not the real one): the data it works from, read from a
// small JSON file, and the JSON it writes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace StandIn
{
	[DataContract]
	public class User
	{
		[DataMember] public string UserId { get; set; }
		[DataMember] public string Password { get; set; }
	}

	[DataContract]
	public class MenuEntry
	{
		[DataMember] public string Title { get; set; }
		[DataMember] public string ImageString { get; set; }
		[DataMember] public string Url { get; set; }
	}

	[DataContract]
	public class Notification
	{
		[DataMember] public string Url { get; set; }
		[DataMember] public string PostParameter { get; set; }
		[DataMember] public string Message { get; set; }
	}

	[DataContract]
	public class ServerData
	{
		[DataMember] public List<User> Users { get; set; }
		[DataMember] public List<MenuEntry> Menu { get; set; }

		public static ServerData Load(string path)
		{
			return Json.Read<ServerData>(File.ReadAllText(path));
		}

		public bool IsUser(string userId, string password)
		{
			return Users.Any(user => user.UserId == userId && user.Password == password);
		}
	}

	public static class Json
	{
		public static T Read<T>(string json)
		{
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json))) {
				return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
			}
		}

		public static string Write<T>(T value)
		{
			using (var stream = new MemoryStream()) {
				new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
	}
}
