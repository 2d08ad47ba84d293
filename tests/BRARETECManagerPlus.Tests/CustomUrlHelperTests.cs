/*
 * Checks how CustomUrlHelper.AnalyzeCustomUrl turns a braretec-plus URL into a path kind, a login
 * and a return URL. Register builds a new LoginData from the query values. Open looks up a login
 * already saved in LoginDataManager and unescapes its url value. An unknown path, a missing
 * required value or another scheme gives null.
 */
using Xunit;

namespace Garlatix.BRARETECManagerPlus.Tests
{
    public class CustomUrlHelperTests
    {
        public CustomUrlHelperTests()
        {
            // xUnit builds a new instance for each test, so this empties the shared singleton's
            // list before every test; the Open case would otherwise depend on logins left by
            // earlier tests.
            LoginDataManager.Instance.LoginDataList.Clear();
        }

        [Fact]
        public void Register_GivesANewLoginFromTheQuery()
        {
            var info = CustomUrlHelper.AnalyzeCustomUrl("braretec-plus://amcplus.example/register?host=127.0.0.1&port=8080&ssl=true&token=abc");

            Assert.Equal(UrlPath.Register, info.UrlPathType);
            Assert.Equal("127.0.0.1", info.Login.IPAddress);
            Assert.Equal("8080", info.Login.PortNumber);
            Assert.True(info.Login.UseSsl);
            Assert.Equal("abc", info.Login.Token);
            // The register URL has no url parameter, so no return path is set.
            Assert.Null(info.ReturnUrl);
        }

        [Fact]
        public void Register_ByHostName_KeepsTheNameAndNoAddress()
        {
            var info = CustomUrlHelper.AnalyzeCustomUrl("braretec-plus://amcplus.example/register?host=server.example&port=8080");

            // A host that is not an IP address goes into HostName. Without an ssl parameter,
            // UseSsl stays false.
            Assert.Equal("server.example", info.Login.HostName);
            Assert.Null(info.Login.IPAddress);
            Assert.False(info.Login.UseSsl);
        }

        [Fact]
        public void Open_FindsTheSavedLogin_AndUnescapesTheUrl()
        {
            var saved = new LoginData("Office", "127.0.0.1", "8080", "a@example.com", "password");
            LoginDataManager.Instance.Add(saved);

            // The url value is percent-escaped: %2F becomes "/", %3F becomes "?" and %3D becomes
            // "=", which gives "/Devices?id=1".
            var info = CustomUrlHelper.AnalyzeCustomUrl("braretec-plus://amcplus.example/open?host=127.0.0.1&url=%2FDevices%3Fid%3D1");

            Assert.Equal(UrlPath.Open, info.UrlPathType);
            // The result is the very instance held by the manager. It is found by host alone,
            // since this URL carries no port.
            Assert.Same(saved, info.Login);
            Assert.Equal("/Devices?id=1", info.ReturnUrl);
        }

        /// <summary>
        /// In order: delete is not a known path, register lacks port, open lacks url, register has
        /// no query, and https is not the custom scheme.
        /// </summary>
        [Theory]
        [InlineData("braretec-plus://amcplus.example/delete?host=127.0.0.1&port=8080")]
        [InlineData("braretec-plus://amcplus.example/register?host=127.0.0.1")]
        [InlineData("braretec-plus://amcplus.example/open?host=127.0.0.1")]
        [InlineData("braretec-plus://amcplus.example/register")]
        [InlineData("https://amcplus.example/register?host=127.0.0.1&port=8080")]
        public void UnknownPathOrMissingValue_GivesNull(string url)
        {
            Assert.Null(CustomUrlHelper.AnalyzeCustomUrl(url));
        }
    }
}
