using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Garlatix.BRARETECManagerPlus.Communication;
using Xunit;

namespace Garlatix.BRARETECManagerPlus.Tests
{
    [Collection("stand-in")]
    public class SearchTests
    {
        private readonly StandInFixture _standIn;

        public SearchTests(StandInFixture standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// Searches one address and returns the first answer received, or fails if none arrives
        /// within 5 seconds.
        /// </summary>
        private static MspSearchData Search(string address)
        {
            using (var client = new MspClient())
            using (var received = new ManualResetEventSlim())
            {
                MspSearchData found = null;
                // The handler may run on another thread. Setting and waiting on the event makes
                // the write to found visible before the helper reads it.
                client.OnSearchReceived += data =>
                {
                    found = data;
                    received.Set();
                };
                Assert.True(client.RequestSearch(new List<string> { address }));
                Assert.True(received.Wait(TimeSpan.FromSeconds(5)), "no answer to the search");
                return found;
            }
        }

        [Fact]
        public void RequestSearch_BringsTheAnnouncedServer()
        {
            var found = Search("127.0.0.1");

            Assert.Equal("127.0.0.1", found.IPAddress);
            // The search answer carries the fixture's HTTP port, not the port used for searching.
            Assert.Equal(_standIn.Port, found.PortNumber);
            Assert.Equal("Stand-in", found.Name);
            Assert.False(found.UseSecure);
        }

        [Fact]
        public void RequestSearch_TellsAnHttpsServer()
        {
            // A second server with https on and its search answers bound to 127.0.0.2. A search
            // sent to that address reaches it and not the fixture.
            using (StandInFixture.Start("127.0.0.2", StandInFixture.FreePort(), "Secure", true, IPAddress.Parse("127.0.0.2")))
            {
                var found = Search("127.0.0.2");

                Assert.Equal("127.0.0.2", found.IPAddress);
                Assert.Equal("Secure", found.Name);
                Assert.True(found.UseSecure);
            }
        }

        [Fact]
        public void AnalyzeData_ReadsTheNameOnlyUpToItsTerminator()
        {
            byte[] header = { 0, 0, 0, 1, 127, 0, 0, 1, 0x1f, 0x90 };

            // Nine bytes are too short for the header, so there is no result.
            Assert.Null(MspSearchData.AnalyzeData(header.Take(9).ToArray()));
            Assert.Null(MspSearchData.AnalyzeData(header).Name);
            // An empty name before the 0 terminator gives null, not "".
            Assert.Null(MspSearchData.AnalyzeData(header.Concat(new byte[] { 0 }).ToArray()).Name);
            // Name bytes with no 0 terminator give a null name.
            Assert.Null(MspSearchData.AnalyzeData(header.Concat(new byte[] { 65, 66 }).ToArray()).Name);

            // Reads 65 and 66 as "AB" and stops at the 0. The 67 after it is ignored.
            var data = MspSearchData.AnalyzeData(header.Concat(new byte[] { 65, 66, 0, 67 }).ToArray());
            Assert.Equal("AB", data.Name);
            Assert.Equal(8080, data.PortNumber);
            Assert.Equal("127.0.0.1", data.IPAddress);
        }

        [Fact]
        public void BroadcastList_LeavesOutLoopback()
        {
            var list = NetworkHelper.GetBroadcastList();

            Assert.DoesNotContain("127.255.255.255", list);
            // Each entry must be a well-formed IP address string.
            Assert.All(list, address => Assert.True(address.IsIpAddressFormat(), address));
        }
    }
}
