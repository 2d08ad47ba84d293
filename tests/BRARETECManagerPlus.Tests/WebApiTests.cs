using System.Linq;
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
            var unreached = new LoginData("None", "127.0.0.1", StandInFixture.FreePort().ToString(), StandInFixture.UserId, StandInFixture.Password);

            Assert.True(await client.AuthUserAsync(_standIn.Login()));
            Assert.False(await client.AuthUserAsync(_standIn.Login("wrong")));
            Assert.Null(await client.AuthUserAsync(unreached));
        }

        [Fact]
        public async Task GetMenu_ReadsTheServersMenu()
        {
            var menu = await new WebApiClient().GetMenuAsync(_standIn.Login());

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
            Assert.Null(await client.GetNotificationAsync(_standIn.Login()));
        }

        [Fact]
        public void EventReceiver_NotifiesTheLatestLoginsEvents()
        {
            var login = _standIn.Login();
            LoginDataManager.Instance.Add(login);
            LoginDataManager.Instance.LatestLogin = login;
            _standIn.QueueEvent("Update finished", "/Devices");

            var notified = new ManualResetEventSlim();
            NotificationInfo received = null;
            EventReceiver.Instance.Notified += (s, list) =>
            {
                received = list.Single();
                notified.Set();
            };
            try
            {
                EventReceiver.Instance.Start();
                Assert.True(notified.Wait(15000), "no notification");
                Assert.Equal("Update finished", received.Message);
            }
            finally
            {
                EventReceiver.Release();
            }
        }
    }
}
