/*
 * Tests LoginData's auto-login URL and LoginDataManager's list, its latest-login tracking and its
 * store under a current-user registry key. The constructor empties the singleton's list so that
 * each test starts with no logins, but the registry value written by one test stays for the next.
 * Persistence is checked through a second manager built by Activator.CreateInstance with nonPublic
 * true, so the values it has come from what it reads back rather than from the singleton's memory.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace Garlatix.BRARETECManagerPlus.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// The key under HKEY_CURRENT_USER whose binary LoginData value the tests read and write
        /// directly.
        /// </summary>
        private const string RegistryPath = @"Software\garlatix\BRARETEC Manager Plus";

        public LoginTests()
        {
            LoginDataManager.Instance.LoginDataList.Clear();
        }

        [Fact]
        public void AutoLoginUrl_EscapesCredentialsAndReturnPath_AndFollowsSsl()
        {
            var login = new LoginData("Office", "127.0.0.1", "8080", "user@example.com", "p&ss");

            // With a null return path, no ReturnUrl is added. "@" becomes %40 and "&" becomes %26,
            // so the password cannot split the query.
            Assert.Equal("http://127.0.0.1:8080/Braretec/User/AutoLogin?UserId=user%40example.com&Password=p%26ss",
                login.CreateAutoLoginUrl(null));
            // "Devices?id=1" gets a /Braretec/ prefix and is then escaped whole, giving
            // %2FBraretec%2FDevices%3Fid%3D1.
            Assert.Equal("http://127.0.0.1:8080/Braretec/User/AutoLogin?UserId=user%40example.com&Password=p%26ss&ReturnUrl=%2FBraretec%2FDevices%3Fid%3D1",
                login.CreateAutoLoginUrl("Devices?id=1"));

            login.UseSsl = true;
            // UseSsl changes only the scheme; the host and port stay. A return path that already
            // starts with "/" is also accepted.
            Assert.StartsWith("https://127.0.0.1:8080/Braretec/User/AutoLogin?", login.CreateAutoLoginUrl("/Devices"));
        }

        [Fact]
        public void Add_RefusesTheSameAddressAndPort_UnlessForced()
        {
            var manager = LoginDataManager.Instance;
            var first = new LoginData("First", "127.0.0.1", "8080", "a@example.com", "password");
            var other = new LoginData("Other", "127.0.0.1", "8081", "a@example.com", "password");
            var again = new LoginData("Again", "127.0.0.1", "8080", "b@example.com", "password");

            Assert.True(manager.Add(first));
            Assert.True(manager.Add(other));
            // The login counts as a duplicate because it has the same address and port, even
            // though its user id differs. A refused Add leaves the list as it was.
            Assert.False(manager.Add(again));
            Assert.Equal(new[] { "First", "Other" }, manager.LoginDataList.ConvertAll(l => l.DisplayName));

            // Forced, the equal entry goes and the new one comes last.
            Assert.True(manager.Add(again, true));
            Assert.Equal(new[] { "Other", "Again" }, manager.LoginDataList.ConvertAll(l => l.DisplayName));
        }

        [Fact]
        public void LatestLogin_IsTheSavedOneWithItsId_AndGoesWithIt()
        {
            var manager = LoginDataManager.Instance;
            var login = new LoginData("Office", "127.0.0.1", "8080", "a@example.com", "password");
            // With nothing saved, there is no latest login, and deleting a login that was never
            // added gives false.
            Assert.Null(manager.LatestLogin);
            Assert.False(manager.Delete(login));

            manager.Add(login);
            manager.LatestLogin = login;
            Assert.Same(login, manager.LatestLogin);

            Assert.True(manager.Delete(login));
            Assert.Empty(manager.LoginDataList);
            // Deleting the login that is the latest also clears LatestLogin.
            Assert.Null(manager.LatestLogin);
        }

        [Fact]
        public void Save_WritesWhatAFreshLoadReadsBack_WithoutTheToken()
        {
            var manager = LoginDataManager.Instance;
            // A token is set here so the test can show that it is not persisted.
            var login = new LoginData("Office", "127.0.0.1", "8080", "a@example.com", "Secret-1") { UseSsl = true, Token = "token" };
            manager.Add(login);
            manager.Add(new LoginData("Home", "127.0.0.1", "8081", "b@example.com", "password"));
            manager.LatestLogin = login;
            manager.Save();

            using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                // The stored bytes, read as UTF-8, must not hold the password as plain text. The
                // reload below still returns it, so Save stores it in a form that can be reversed.
                Assert.DoesNotContain("Secret-1", Encoding.UTF8.GetString((byte[])key.GetValue("LoginData")));
            }
            var loaded = (LoginDataManager)Activator.CreateInstance(typeof(LoginDataManager), true);

            // The reload keeps the order in which the logins were added.
            Assert.Equal(new[] { "Office", "Home" }, loaded.LoginDataList.ConvertAll(l => l.DisplayName));
            var latest = loaded.LatestLogin;
            // The latest login is restored as the entry with the same Id, not as the same object.
            Assert.Equal(login.Id, latest.Id);
            Assert.Equal("8080", latest.PortNumber);
            Assert.Equal("a@example.com", latest.UserId);
            Assert.Equal("Secret-1", latest.Password);
            Assert.True(latest.UseSsl);
            // The token is not saved, so a reloaded login has none.
            Assert.Null(latest.Token);
        }

        [Fact]
        public void Load_ReadsAStoreSavedUnencrypted()
        {
            // Writes the store with a plain DataContractSerializer and no encryption into the same
            // value Save uses. Loading must still accept this form and yield the password as
            // written.
            var store = new LoginDataManager.StoreLoginData();
            store.LoginDataList.Add(new LoginData("Office", "127.0.0.1", "8080", "a@example.com", "password"));
            using (var stream = new MemoryStream())
            using (var key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                new DataContractSerializer(typeof(LoginDataManager.StoreLoginData)).WriteObject(stream, store);
                key.SetValue("LoginData", stream.ToArray(), RegistryValueKind.Binary);
            }

            var loaded = (LoginDataManager)Activator.CreateInstance(typeof(LoginDataManager), true);

            Assert.Equal("password", Assert.Single(loaded.LoginDataList).Password);
        }
    }
}
