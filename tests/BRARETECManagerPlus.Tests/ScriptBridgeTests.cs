using System;
using System.Net;
using System.Reflection;
using System.Threading;
using Garlatix.BRARETECManagerPlus.Hub;
using Xunit;

namespace Garlatix.BRARETECManagerPlus.Tests
{
    /// <summary>
    /// The page's part: a script function, called through its default member.
    /// </summary>
    [DefaultMember(nameof(Call))]
    public class PageCallback
    {
        /// <summary>
        /// The event stays set once it is signalled, so a callback that fires before the test
        /// starts waiting still counts.
        /// </summary>
        public ManualResetEventSlim Called { get; } = new ManualResetEventSlim();

        public void Call()
        {
            Called.Set();
        }

        public void AssertCalled(string what)
        {
            // Waits up to 15 seconds; if no call comes, the assert fails with the given message.
            Assert.True(Called.Wait(TimeSpan.FromSeconds(15)), what);
        }
    }

    [Collection("stand-in")]
    public class ScriptBridgeTests
    {
        private readonly StandInFixture _standIn;

        public ScriptBridgeTests(StandInFixture standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void ThePage_ConnectsToTheHub_AndHearsOfDeviceUpdates()
        {
            // The bridge is given an action that does nothing with the url it receives.
            using (var bridge = new ScriptManager(url => { }))
            {
                var connected = new PageCallback();
                var updateSent = new PageCallback();
                var updated = new PageCallback();

                bridge.ConnectControlHub(string.Format("http://127.0.0.1:{0}/", _standIn.Port), connected);
                connected.AssertCalled("not connected");
                // The completion callback is registered before the update is requested, so a fast
                // completion cannot be missed.
                bridge.SetOnCompleteAllDeviceUpdateRequest(updated);
                bridge.AllDeviceUpdate(updateSent);

                updateSent.AssertCalled("AllDeviceUpdate did not call back");
                updated.AssertCalled("OnCompleteAllDeviceUpdateRequest did not reach the page");
            }
        }

        [Fact]
        public void ThePage_HearsWhenTheServerGoesAway()
        {
            var port = StandInFixture.FreePort();
            var server = StandInFixture.Start("127.0.0.1", port, "Leaving", false, IPAddress.Parse("127.0.0.2"));
            using (var bridge = new ScriptManager(url => { }))
            {
                var connected = new PageCallback();
                var disconnected = new PageCallback();
                // The disconnect callback is set before connecting, so it is in place when the
                // server stops.
                bridge.SetOnDisconnected(disconnected);
                bridge.ConnectControlHub(string.Format("http://127.0.0.1:{0}/", port), connected);
                connected.AssertCalled("not connected");

                // Stopping the server drops the hub connection, and the bridge must report this to
                // the page.
                server.Dispose();

                disconnected.AssertCalled("the page was not told");
            }
        }

        [Fact]
        public void ThePage_IsNotToldOfAConnection_WhenNoServerAnswers()
        {
            using (var bridge = new ScriptManager(url => { }))
            {
                var connected = new PageCallback();
                // Nothing listens on a port that FreePort has just released, so the connection
                // attempt fails.
                bridge.ConnectControlHub(string.Format("http://127.0.0.1:{0}/", StandInFixture.FreePort()), connected);

                // The test waits the full 5 seconds and requires that the connected callback was
                // never invoked.
                Assert.False(connected.Called.Wait(TimeSpan.FromSeconds(5)), "told of a connection that failed");
            }
        }

        [Fact]
        public void CreateControlHub_WithoutAnAddress_GivesNull()
        {
            // An empty address gives no hub.
            Assert.Null(ControlHub.CreateControlHub("", null));
        }
    }
}
