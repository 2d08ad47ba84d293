using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Garlatix.BRARETECManagerPlus.Communication;
using Xunit;

namespace Garlatix.BRARETECManagerPlus.Tests
{
    [Collection("stand-in")]
    public class WebApiTests
    {
        private readonly StandInFixture _standIn;

        public WebApiTests(StandInFixture standIn)
        {
            _standIn = standIn;
            LoginDataManager.Instance.LoginDataList.Clear();
        }

        [Fact]
        public async Task AuthUser_TellsAcceptedRejectedAndUnreached()
        {
            var client = new WebApiClient();
            // No server listens on this port, so the call cannot reach anything.
            var unreached = new LoginData("None", "127.0.0.1", StandInFixture.FreePort().ToString(), StandInFixture.UserId, StandInFixture.Password);

            Assert.True(await client.AuthUserAsync(_standIn.Login()));
            Assert.False(await client.AuthUserAsync(_standIn.Login("wrong")));
            // AuthUserAsync gives true when the user is accepted, false when rejected, and null
            // when the server cannot be reached.
            Assert.Null(await client.AuthUserAsync(unreached));
        }

        [Fact]
        public async Task GetMenu_ReadsTheServersMenu()
        {
            var menu = await new WebApiClient().GetMenuAsync(_standIn.Login());

            // The titles come back in the order ServerData lists them.
            Assert.Equal(new[] { "Devices", "Settings" }, menu.Select(m => m.Title));
            Assert.Equal("/Devices", menu[0].Url);
        }

        [Fact]
        public async Task GetNotification_GivesEachEventOnce()
        {
            var client = new WebApiClient();
            _standIn.QueueEvent("Device 3 stopped", "/Devices/3");

            var list = await client.GetNotificationAsync(_standIn.Login());

            Assert.Equal("Device 3 stopped", list.Single().Message);
            Assert.Equal("/Devices/3", list.Single().Url);
            // Once the queued event has been given, a second call returns null rather than an
            // empty list.
            Assert.Null(await client.GetNotificationAsync(_standIn.Login()));
        }

        [Fact]
        public void EventReceiver_NotifiesTheLatestLoginsEvents()
        {
            _standIn.QueueEvent("Update finished", "/Devices");

            Assert.Equal("Update finished", FirstNotification(_standIn.Login(), 15000).Message);
        }

        [Fact]
        public void EventReceiver_PollsAgain_AfterAnAnswerThatIsNotJson()
        {
            // A plain HttpListener stands in here so that the test can script each answer.
            var port = StandInFixture.FreePort();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                server.Start();
                // The first answer is not JSON; the second is a JSON array with one notification.
                // After both are sent, the loop ends and no further request gets an answer.
                var answers = new Queue<string>(new[] { "<html>Busy</html>", "[{\"Message\":\"Back\",\"Url\":\"/\"}]" });
                Task.Run(() =>
                {
                    while (answers.Count > 0)
                    {
                        // Blocks until the next request arrives and answers it whatever its path.
                        var context = server.GetContext();
                        var body = Encoding.UTF8.GetBytes(answers.Dequeue());
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                var login = new LoginData("Busy", "127.0.0.1", port.ToString(), StandInFixture.UserId, StandInFixture.Password);

                // The longer timeout leaves room for the receiver to poll a second time after the
                // answer that is not JSON.
                Assert.Equal("Back", FirstNotification(login, 25000).Message);
            }
        }

        /// <summary>
        /// Makes the login the latest and runs the receiver until its first notification.
        /// </summary>
        private static NotificationInfo FirstNotification(LoginData login, int timeoutMsec)
        {
            // The result of Add is not checked; the constructor's clearing keeps this login from
            // being refused as a duplicate.
            LoginDataManager.Instance.Add(login);
            LoginDataManager.Instance.LatestLogin = login;

            var notified = new ManualResetEventSlim();
            NotificationInfo received = null;
            // The handler takes the single notification in the list and sets the event the test
            // waits on.
            EventReceiver.Instance.Notified += (s, list) =>
            {
                received = list.Single();
                notified.Set();
            };
            try
            {
                // The receiver is started only after subscribing, so its first notification cannot
                // be missed.
                EventReceiver.Instance.Start();
                Assert.True(notified.Wait(timeoutMsec), "no notification");
                return received;
            }
            finally
            {
                // This runs whether the wait succeeds or the assert throws.
                EventReceiver.Release();
            }
        }
    }
}
