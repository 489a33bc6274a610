using DuoManager.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace DuoManager.ViewModels
{
    /// <summary>
    /// Verifies a Ko-fi supporter by e-mail through the licence server at LicenseServerUrl.
    /// </summary>
    internal static class KoFiClient
    {
        internal const string EmailValueName = "KoFiEmail";

        internal const string VerificationCodeValueName = "KoFiVerificationCode";

        /// <summary>
        /// Has the server mail a verification code; throws unless it succeeds.
        /// </summary>
        public static async Task RequestVerificationCodeAsync(string email)
        {
            using (HttpResponseMessage response = await PostAsync("request-verification-code", new { email }))
                response.EnsureSuccessStatusCode();
        }

        public static async Task<bool> CheckVerificationCodeAsync(string email, string code)
        {
            using (HttpResponseMessage response = await PostAsync("check-verification-code", new { email, code }))
                return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Registers the licence with the server, throwing unless it succeeds, then stores the
        /// e-mail and the encrypted code under SOFTWARE\Duo for PatreonClient to check.
        /// </summary>
        public static async Task CreateLicenseAsync(string email, string code)
        {
            using (HttpResponseMessage response = await PostAsync("create-license", new { email, code }))
                response.EnsureSuccessStatusCode();

            var storedEmail = new RegistryValueViewModel(RegistryHive.LocalMachine, @"SOFTWARE\Duo", EmailValueName, RegistryValueKind.String, null);
            storedEmail.StringValue = email;
            storedEmail.SaveValue();

            PatreonClient.Store(new RegistryValueViewModel(RegistryHive.LocalMachine, @"SOFTWARE\Duo", VerificationCodeValueName, RegistryValueKind.String, null), code);
        }

        private static async Task<HttpResponseMessage> PostAsync(string path, object body)
        {
            using (HttpClient http = new HttpClient())
                return await http.PostAsync(Settings.Default.LicenseServerUrl + "/" + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        }
    }
}
