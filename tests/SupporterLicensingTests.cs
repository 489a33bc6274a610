/*
 * Tests supporter licensing against local fake Patreon and license servers, which each test
 * instance starts on free ports. The constructor points the settings at those servers, and Dispose
 * reloads the settings and stops them. The tests sign in through the authorization redirect, then
 * check that tokens are stored encrypted in the registry, that licensing starts at 1000 cents,
 * that an expired token is refreshed, that a restart licenses from stored tokens, and that a Ko-fi
 * refusal stores nothing.
 */
using DuoManager.Helpers;
using DuoManager.Properties;
using DuoManager.ViewModels;
using SupporterServers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace DuoManager.Tests
{
    public class SupporterLicensingTests : RegistryTest
    {
        private readonly PatreonServer _Patreon = new PatreonServer(FreePort());

        private readonly LicenseServer _LicenseServer = new LicenseServer(FreePort());

        public SupporterLicensingTests()
        {
            // The URLs are set before any client is created, so every client built in a test
            // reaches these fake servers.
            Settings.Default["PatreonUrl"] = _Patreon.Url;
            Settings.Default["LicenseServerUrl"] = _LicenseServer.Url;
        }

        public override void Dispose()
        {
            // Reload throws away the URL overrides, so the servers' ports don't carry over to
            // later tests.
            Settings.Default.Reload();
            _Patreon.Dispose();
            _LicenseServer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Signs in as OAuthDialog does: follows the authorization URL and takes the code from the
        /// redirect to the callback address.
        /// </summary>
        private static async Task<string> SignIn(PatreonClient client)
        {
            // Redirects are turned off so the redirect status and its Location header come back to
            // the test instead of being followed.
            using (var http = new HttpClient(new HttpClientHandler() { AllowAutoRedirect = false }))
            using (HttpResponseMessage response = await http.GetAsync(client.GetAuthorizationUrl()))
            {
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                string callback = response.Headers.Location.OriginalString;
                Assert.StartsWith("http://localhost:38299/oauth", callback);
                // Takes the code value up to the next ampersand; for example, a callback ending in
                // "?code=xyz&state=1" gives "xyz".
                return Regex.Match(callback, "code=([^&]+)").Groups[1].Value;
            }
        }

        private static string StoredToken(string name)
        {
            // The value name is also the second argument on decrypt, matching how the Ko-fi code
            // is encrypted further down.
            return CryptographyHelper.DecryptString((string)ReadValue(DuoKey, name), name);
        }

        [Fact]
        public async Task PatreonSignInStoresEncryptedTokensAndLicensesFromTenDollars()
        {
            var client = new PatreonClient();
            var changes = new List<string>();
            client.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            Assert.True(await client.Authenticate(await SignIn(client), "authorization_code"));
            string accessToken = StoredToken("PatreonAccessToken");
            // Comparing the decrypted token with the raw registry value shows the token is not
            // stored as plain text.
            Assert.NotEqual(accessToken, ReadValue(DuoKey, "PatreonAccessToken"));
            Assert.NotEqual(StoredToken("PatreonRefreshToken"), ReadValue(DuoKey, "PatreonRefreshToken"));

            await client.UpdateLicenseStatus();
            Assert.False(client.Licensed);
            // While Licensed stays false, no change notice is raised.
            Assert.Empty(changes);

            // At 1000 cents the client is licensed and at 999 it is not, so 1000 is the exact
            // threshold.
            _Patreon.SetEntitledAmountCents(1000);
            await client.UpdateLicenseStatus();
            Assert.True(client.Licensed);
            Assert.Equal(new[] { "Licensed" }, changes);

            _Patreon.SetEntitledAmountCents(999);
            await client.UpdateLicenseStatus();
            Assert.False(client.Licensed);

            // A refused code must leave the earlier stored access token unchanged.
            Assert.False(await client.Authenticate("unknown", "authorization_code"));
            Assert.Equal(accessToken, StoredToken("PatreonAccessToken"));
        }

        [Fact]
        public async Task AnExpiredAccessTokenIsRefreshedAndTheStoredTokensLicenseTheNextStart()
        {
            var client = new PatreonClient();
            Assert.True(await client.Authenticate(await SignIn(client), "authorization_code"));
            string refreshToken = StoredToken("PatreonRefreshToken");
            _Patreon.SetEntitledAmountCents(1000);

            // With the access token expired, the status check has to refresh it, which also
            // replaces the stored refresh token.
            _Patreon.ExpireAccessTokens();
            await client.UpdateLicenseStatus();
            Assert.True(client.Licensed);
            Assert.NotEqual(refreshToken, StoredToken("PatreonRefreshToken"));

            // This client never authenticates, so it can only be licensed by the tokens already in
            // the registry.
            var restarted = new PatreonClient();
            await restarted.UpdateLicenseStatus();
            Assert.True(restarted.Licensed);

            // The view model's own client checks the stored tokens as it starts. Its change
            // notice also reaches Instance, which Mono can't load, so IsPaid is polled.
            var settings = new MainViewModel();
            // Polls up to 100 times at 50 ms each, about five seconds, before the final assertion.
            for (int i = 0; i < 100 && !settings.IsPaid; i++)
                await Task.Delay(50);
            Assert.True(settings.IsPaid);
        }

        [Fact]
        public async Task KoFiRefusedByTheLicenseServerStoresAndLicensesNothing()
        {
            // The license server refuses the address: both the code request and license creation
            // throw, and the check returns false.
            await Assert.ThrowsAsync<HttpRequestException>(() => KoFiClient.RequestVerificationCodeAsync("fan@example.com"));
            Assert.False(await KoFiClient.CheckVerificationCodeAsync("fan@example.com", "abc123"));
            await Assert.ThrowsAsync<HttpRequestException>(() => KoFiClient.CreateLicenseAsync("fan@example.com", "abc123"));
            // After these refusals, neither the e-mail nor the code reaches the registry.
            Assert.Null(ReadValue(DuoKey, "KoFiEmail"));
            Assert.Null(ReadValue(DuoKey, "KoFiVerificationCode"));

            // A stored e-mail and code are asked about again, and the server still refuses them.
            WriteKey(DuoKey, "KoFiEmail", "fan@example.com", "KoFiVerificationCode", CryptographyHelper.EncryptString("abc123", "KoFiVerificationCode"));
            // This client has no Patreon sign-in, so only the stored Ko-fi values could license
            // it.
            var client = new PatreonClient();
            await client.UpdateLicenseStatus();
            Assert.False(client.Licensed);
        }
    }
}
