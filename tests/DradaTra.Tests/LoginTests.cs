/*
 * Drives MilelixLogin against the local service that ServiceFixture starts on port 8765: password
 * and token sign-in, re-login, token expiry, status changes and their realtime events, domain
 * lookup and free speed-dial keys. Each sign-in writes into the program's shared settings, the
 * static LoginStatusList and Tokens, and the settings row that DB reads from the default database.
 * Several assertions therefore read what the call just before them stored. Tests that change a
 * setting or the service's store put it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using DradaTra.Helpers;
using DradaTra.SpeedDialsResources;
using DradaTra.SQLite;
using MilelixRealtimeAPI;
using Xunit;

namespace DradaTra.Tests
{
    /// <summary>
    /// Joining the "service" collection gives these tests the one shared fixture, and xUnit does
    /// not run them in parallel with SipTests, which share the same settings.
    /// </summary>
    [Collection("service")]
    public class LoginTests
    {
        /// <summary>
        /// Asserting 0 here makes a failed sign-in fail the calling test. The SSO test uses the
        /// fourth argument for a token and the fifth for a provider number.
        /// </summary>
        private static MilelixLogin LogIn(string user = "agent1@example.com", string password = "secret1")
        {
            var login = new MilelixLogin();
            Assert.Equal(0, login.SendLogin(user, password, "", "", 0));
            return login;
        }

        [Fact]
        public void SendLogin_FillsTheLineUserStatusesAndStoredTokens()
        {
            var login = LogIn("agent2@example.com", "secret2");
            // The line credentials come from the login answer: agent2's extension is 102.
            Assert.Equal("102", login.ExtensionUsername);
            Assert.Equal("linepass2", login.ExtensionPassword);
            Assert.True(login.IsSRtp);
            Assert.Equal("102", AppSettings.Default["MilelixUserID"]);
            // The account's data from the answer is kept where the program reads it.
            Assert.Equal(false, AppSettings.Default["SoftphoneMuteRecording"]);
            Assert.Equal(true, AppSettings.Default["SoftphoneHideSSO"]);
            Assert.Equal(true, AppSettings.Default["SoftphoneDisableDND"]);
            Assert.Contains((List<SpeedDialsJsonMapper>)AppSettings.Default["SpeedDialsTeamExtensions"], c => c.extension_user == "101" && c.whisper == "*31101");
            // A status with ID -1 is listed alongside the service's statuses.
            Assert.Contains(MilelixLogin.LoginStatusList, s => s.LoginStatusId == -1);
            Assert.Equal("code102", AppSettings.Default["MilelixUserCode"]);
            Assert.Contains(MilelixLogin.LoginStatusList, s => s.LoginStatusName == "Offline" && s.LoginStatusId == 2);
            // A new DB reads the default database file, the same one that SendLogin wrote.
            var stored = new DB().LoadSettingFromDb();
            Assert.Equal("agent2@example.com", stored.VcLoginUser);
            Assert.False(string.IsNullOrEmpty(stored.VcToken));
            Assert.False(string.IsNullOrEmpty(stored.VcRefreshToken));
        }

        [Fact]
        public void WithoutService_LoginAnswersMinusThreeAndReLoginFallsBackOnCachedStatuses()
        {
            // With the service up, a wrong password gives -1. That differs from the -3 below,
            // where only the refresh URL is unreachable.
            Assert.Equal(-1, new MilelixLogin().SendLogin("agent1@example.com", "wrong", "", "", 0));
            LogIn();
            // The list is cleared so that the count of 5 proves it was refilled, not left over
            // from LogIn.
            MilelixLogin.LoginStatusList = null;
            var url = AppSettings.Default["RefreshTokenUrl"];
            // Nothing listens on port 1 of the loopback address, so every request to this URL
            // fails.
            AppSettings.Default["RefreshTokenUrl"] = "http://127.0.0.1:1/refresh";
            try
            {
                Assert.Equal(-3, new MilelixLogin().SendLogin("agent1@example.com", "secret1", "", "", 0));
                Assert.Equal(-3, new MilelixLogin().SendReLogin(false, false));
                // The failed sign-in still leaves the list filled with the 5 cached statuses.
                Assert.Equal(5, MilelixLogin.LoginStatusList.Count);
                MilelixLogin.LoginStatusList = null;
                MilelixLogin.LoadCachedStatuses(); // what the window does on start
                Assert.Equal(5, MilelixLogin.LoginStatusList.Count);
            }
            finally
            {
                // Restored in finally because the settings object is shared by every later test.
                AppSettings.Default["RefreshTokenUrl"] = url;
            }
        }

        [Fact]
        public void SendReLogin_BuysNewTokensWithTheStoredRefreshToken()
        {
            LogIn();
            var before = new DB().LoadSettingFromDb();
            var login = new MilelixLogin();
            // With true as the first argument, the stored refresh token buys new tokens. The call
            // with false, false further down signs in with the stored token alone.
            Assert.Equal(0, login.SendReLogin(true, false));
            var after = new DB().LoadSettingFromDb();
            Assert.NotEqual(before.VcToken, after.VcToken);
            Assert.NotEqual(before.VcRefreshToken, after.VcRefreshToken);
            // Extension 101 is agent1's, the user that LogIn signed in.
            Assert.Equal("101", login.ExtensionUsername);
            // The spent refresh token is refused, and the stored token still signs in.
            Assert.Equal(0, new MilelixLogin().SendReLogin(false, false));
        }

        [Fact]
        public void ExpiredToken_IsRefusedAndTheRefreshTokenBuysNewOnes()
        {
            // The service issues tokens that expire after 1 second. The lifetime goes back to
            // 43200 seconds (12 hours) before anything else runs.
            ServiceFixture.Store["TokenSeconds"] = 1;
            try { LogIn(); }
            finally { ServiceFixture.Store["TokenSeconds"] = 43200; }
            var spent = MilelixLogin.Tokens;
            // 1.5 seconds outlives the 1-second token, so the re-login must use the refresh token.
            Thread.Sleep(1500);
            Assert.Equal(0, new MilelixLogin().SendReLogin(false, false));
            Assert.NotEqual(spent.Token, MilelixLogin.Tokens.Token);
            Assert.NotEqual(spent.RefreshToken, MilelixLogin.Tokens.RefreshToken);
            // The refreshed token is also written to the stored settings row.
            Assert.Equal(MilelixLogin.Tokens.Token, new DB().LoadSettingFromDb().VcToken);
        }

        [Fact]
        public void StoredTokenExpiry_ReadsBackUnderADayFirstCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // en-GB reads dates day first, and Convert.ToDateTime parses with the current culture,
            // so the stored expiry must be readable in that order.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                LogIn();
                // As the window reads it at start and in its refresh timer.
                var expiry = Convert.ToDateTime(new DB().LoadSettingFromDb().VcTokenExpiry);
                // The token lifetime is 43200 seconds, and 10 seconds are allowed for the sign-in
                // round trip. For example, an expiry stored 12 hours ahead that is read back 1
                // second later gives about 43199.
                Assert.InRange((expiry - DateTime.Now).TotalSeconds, 43190, 43200);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void SsoLogIn_FindsTheUserFromTheTokensEmailClaim()
        {
            // Part encodes JSON as base64url without padding: '+' becomes '-', '/' becomes '_',
            // and trailing '=' signs are removed.
            string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // A three-part token: a header with alg none, a payload holding only an email claim,
            // and a literal signature.
            string token = Part("{\"alg\":\"none\"}") + "." + Part("{\"email\":\"gil@google-sso.example\"}") + ".sig";
            // With provider 2, which the SamlHelper test shows is this domain's ID, the email
            // finds user 104. With provider 1 the same token is refused with -1.
            Assert.Equal(0, new MilelixLogin().SendLogin("", "", "", token, 2));
            Assert.Equal("104", AppSettings.Default["MilelixUserID"]);
            Assert.Equal(-1, new MilelixLogin().SendLogin("", "", "", token, 1)); // not a Microsoft domain
        }

        [Fact]
        public void SetLoginStatus_IsSentBeforeItReturns()
        {
            LogIn();
            new MilelixLogin().SetLoginStatus(4, false);
            // The service's first stored user already shows status 4 when the call returns, so the
            // request completes before SetLoginStatus returns.
            Assert.Equal(4, (int)ServiceFixture.Store["Users"][0]["Status"]);
        }

        [Fact]
        public void StatusChange_ComesBackAsLoginStatusChangeEvent()
        {
            var login = LogIn();
            var received = new ManualResetEventSlim();
            MilelixRealtimeResponseArgs args = null;
            // The handler keeps the event's arguments and sets the signal; the wait below gives up
            // after 5 seconds.
            login.LoginStatusChangeEvent += (s, e) => { args = e; received.Set(); };
            Thread.Sleep(800); // the feed's first read
            login.SetLoginStatus(3, true);
            Assert.True(received.Wait(TimeSpan.FromSeconds(5)));
            dynamic data = args.Data;
            Assert.Equal("EXTENSION", args.Name);
            // 101 is the extension of the user that LogIn signed in.
            Assert.Equal(101, (int)data.data.userID);
            Assert.Equal(3, (int)data.data.representativeStatus);
        }

        [Fact]
        public void SamlHelper_AsksTheServiceForTheDomainsProvider()
        {
            // The domain comes back lower-cased, and text without '@' gives an empty string.
            Assert.Equal("google-sso.example", SamlHelper.GetDomain("a@Google-SSO.example"));
            Assert.Equal("", SamlHelper.GetDomain("no-domain"));
            // Two SSO domains map to provider IDs 2 and 1; any other domain gives -1.
            Assert.Equal(2, SamlHelper.IsSamlDomain("google-sso.example").ID);
            Assert.Equal(1, SamlHelper.IsSamlDomain("microsoft-sso.example").ID);
            Assert.Equal(-1, SamlHelper.IsSamlDomain("example.com").ID);
        }

        [Fact]
        public void SpeedDialModel_GetsTheUsersFreeKeys()
        {
            var free = new SpeedDialModel().GetAvailableNumbers("code101");
            // The service reports 17 free keys for code101, and key 1 is not among them.
            Assert.Equal(17, free.Count);
            Assert.DoesNotContain(1, free);
        }
    }
}
