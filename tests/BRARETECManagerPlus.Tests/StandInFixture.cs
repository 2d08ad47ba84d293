using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garlatix.BRARETECManagerPlus.Tests
{
    /// <summary>
    /// The stand-in server in this process: HTTP on a free port of 127.0.0.1, search answers on
    /// 127.0.0.1:60002.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public const string UserId = "user@example.com";
        public const string Password = "password1";

        /// <summary>
        /// Taken once, when the fixture is built, and used both for the server and for every login
        /// and URL.
        /// </summary>
        public int Port { get; } = FreePort();
        public Server Server { get; }

        public StandInFixture()
        {
            Server = Start("127.0.0.1", Port, "Stand-in", false, IPAddress.Loopback);
        }

        public static Server Start(string address, int port, string name, bool https, IPAddress udpBind)
        {
            // The data is built in code rather than read through ServerData.Load, so the user here
            // always matches UserId and Password.
            var data = new ServerData
            {
                Users = new List<User> { new User { UserId = UserId, Password = Password } },
                Menu = new List<MenuEntry>
                {
                    new MenuEntry { Title = "Devices", Url = "/Devices", ImageString = "" },
                    new MenuEntry { Title = "Settings", Url = "/Settings", ImageString = "" },
                },
            };
            var server = new Server(data, address, port, name, https, udpBind);
            // The server is started before it is returned; the caller owns it and disposes it.
            server.Start();
            return server;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once, so the
            // port is free again, but another process could take it before the test uses it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public LoginData Login(string password = Password)
        {
            return new LoginData("Stand-in", "127.0.0.1", Port.ToString(), UserId, password);
        }

        /// <summary>
        /// Makes the server notify the user, as a person would.
        /// </summary>
        public void QueueEvent(string message, string url)
        {
            using (var client = new HttpClient())
            {
                // Each value is escaped with EscapeDataString. The POST queues one notification
                // for UserId on the server.
                var address = string.Format("http://127.0.0.1:{0}/Braretec/api/Events?userId={1}&message={2}&url={3}",
                    Port, Uri.EscapeDataString(UserId), Uri.EscapeDataString(message), Uri.EscapeDataString(url));
                // Result blocks until the request completes, and EnsureSuccessStatusCode throws if
                // the status is not a success.
                client.PostAsync(address, new StringContent("")).Result.EnsureSuccessStatusCode();
            }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
