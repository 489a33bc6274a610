using DuoManager.Helpers;
using DuoManager.Properties;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DuoManager.ViewModels
{
    /// <summary>
    /// Tells whether the user supports the project through Patreon or Ko-fi. Only the servers'
    /// answers set Licensed; what is stored under SOFTWARE\Duo is the means to ask them again.
    /// </summary>
    internal class PatreonClient : BaseViewModel
    {
        /// <summary>
        /// OAuthDialog intercepts the navigation to this address and takes the code from it.
        /// </summary>
        private const string RedirectUri = "http://localhost:38299/oauth";

        /// <summary>
        /// The $10 minimum that unlocks the supporter benefits.
        /// </summary>
        private const int MinimumEntitledAmountCents = 1000;

        private RegistryValueViewModel _StoredAccessToken = new RegistryValueViewModel(RegistryHive.LocalMachine, @"SOFTWARE\Duo", "PatreonAccessToken", RegistryValueKind.String, null);

        private RegistryValueViewModel _StoredRefreshToken = new RegistryValueViewModel(RegistryHive.LocalMachine, @"SOFTWARE\Duo", "PatreonRefreshToken", RegistryValueKind.String, null);

        private RegistryValueViewModel _StoredKoFiEmail = new RegistryValueViewModel(RegistryHive.LocalMachine, @"SOFTWARE\Duo", KoFiClient.EmailValueName, RegistryValueKind.String, null);

        private RegistryValueViewModel _StoredKoFiVerificationCode = new RegistryValueViewModel(RegistryHive.LocalMachine, @"SOFTWARE\Duo", KoFiClient.VerificationCodeValueName, RegistryValueKind.String, null);

        private string _AccessToken;

        private string _RefreshToken;

        private string _KoFiVerificationCode;

        private bool _Licensed;

        public bool Licensed
        {
            get => _Licensed;

            private set
            {
                if (_Licensed == value)
                    return;

                _Licensed = value;
                OnPropertyChanged(nameof(Licensed));
            }
        }

        public PatreonClient()
        {
            DeserializeFromRegistry();
        }

        public string GetAuthorizationUrl()
        {
            return Settings.Default.PatreonUrl + "/oauth2/authorize?response_type=code&client_id=" + Uri.EscapeDataString(Settings.Default.PatreonClientId) + "&scope=" + Uri.EscapeDataString("identity identity.memberships") + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri);
        }

        /// <summary>
        /// Trades an authorization code ("authorization_code") or the refresh token
        /// ("refresh_token") for new tokens and stores them; on any failure the old ones stay.
        /// </summary>
        public async Task<bool> Authenticate(string code, string grantType)
        {
            var form = new Dictionary<string, string>()
            {
                { "grant_type", grantType },
                { grantType == "refresh_token" ? "refresh_token" : "code", code },
                { "client_id", Settings.Default.PatreonClientId },
                { "redirect_uri", RedirectUri },
            };

            try
            {
                using (HttpClient http = new HttpClient())
                using (HttpResponseMessage response = await http.PostAsync(Settings.Default.PatreonUrl + "/api/oauth2/token", new FormUrlEncodedContent(form)))
                {
                    if (!response.IsSuccessStatusCode)
                        return false;

                    JObject tokens = JObject.Parse(await response.Content.ReadAsStringAsync());
                    string accessToken = (string)tokens["access_token"];
                    string refreshToken = (string)tokens["refresh_token"];

                    if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
                        return false;

                    _AccessToken = accessToken;
                    _RefreshToken = refreshToken;
                    Store(_StoredAccessToken, accessToken);
                    Store(_StoredRefreshToken, refreshToken);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Licensed becomes whether Patreon or the Ko-fi licence server confirms a supporter; a
        /// failure of either counts as no.
        /// </summary>
        public async Task UpdateLicenseStatus()
        {
            Licensed = await IsPatreonSupporter() || await IsKoFiSupporter();
        }

        /// <summary>
        /// Reloads what Authenticate and KoFiClient.CreateLicenseAsync stored, then checks the
        /// licence again without waiting for the answer.
        /// </summary>
        public void DeserializeFromRegistry()
        {
            _AccessToken = Load(_StoredAccessToken);
            _RefreshToken = Load(_StoredRefreshToken);
            _KoFiVerificationCode = Load(_StoredKoFiVerificationCode);
            _StoredKoFiEmail.LoadValue();
            _ = UpdateLicenseStatus();
        }

        private async Task<bool> IsPatreonSupporter()
        {
            if (_AccessToken == null)
                return false;

            try
            {
                string identity = await GetIdentity();

                // An expired access token is renewed once with the refresh token.
                if (identity == null && _RefreshToken != null && await Authenticate(_RefreshToken, "refresh_token"))
                    identity = await GetIdentity();

                if (identity == null)
                    return false;

                JToken included = JObject.Parse(identity)["included"];
                return included != null && included.Any(item => (string)item["type"] == "member" && ((int?)item["attributes"]?["currently_entitled_amount_cents"] ?? 0) >= MinimumEntitledAmountCents);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The identity with its memberships, or null when Patreon refuses the access token.
        /// </summary>
        private async Task<string> GetIdentity()
        {
            using (HttpClient http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _AccessToken);

                using (HttpResponseMessage response = await http.GetAsync(Settings.Default.PatreonUrl + "/api/oauth2/v2/identity?include=memberships&fields[member]=currently_entitled_amount_cents"))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        return null;

                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        private async Task<bool> IsKoFiSupporter()
        {
            string email = _StoredKoFiEmail.StringValue;

            if (string.IsNullOrEmpty(email) || _KoFiVerificationCode == null)
                return false;

            try
            {
                return await KoFiClient.CheckVerificationCodeAsync(email, _KoFiVerificationCode);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A value that is missing or doesn't decrypt counts as absent.
        /// </summary>
        private static string Load(RegistryValueViewModel value)
        {
            value.LoadValue();

            try
            {
                return CryptographyHelper.DecryptString(value.StringValue, value.ValueName);
            }
            catch
            {
                return null;
            }
        }

        internal static void Store(RegistryValueViewModel value, string text)
        {
            value.StringValue = CryptographyHelper.EncryptString(text, value.ValueName);
            value.SaveValue();
        }
    }
}
