// Stand-in for the company's server (not the real one), run from the command line:
//   StandInServer.exe [--port 8080] [--address 127.0.0.1] [--name NAME] [--https] [--data data.json]
// It serves HTTP on the address and port, and answers searches on UDP port 60002 of every
// interface, announcing that address, port and name.
using System;
using System.IO;
using System.Net;

namespace StandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var port = 8080;
			var address = "127.0.0.1";
			var name = "Stand-in server";
			var https = false;
			var dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
			for (var i = 0; i < args.Length; i++) {
				switch (args[i]) {
				case "--port": port = int.Parse(args[++i]); break;
				case "--address": address = args[++i]; break;
				case "--name": name = args[++i]; break;
				case "--https": https = true; break;
				case "--data": dataPath = args[++i]; break;
				default: throw new ArgumentException("Unknown argument " + args[i]);
				}
			}

			using (var server = new Server(ServerData.Load(dataPath), address, port, name, https, IPAddress.Any)) {
				server.Start();
				Console.WriteLine("Serving http://{0}:{1}/Braretec as \"{2}\". Press Enter to stop.", address, port, name);
				Console.ReadLine();
			}
		}
	}
}
