using System;
using System.Security.Cryptography;
using System.Text;

namespace DuoManager.Helpers
{
    /// <summary>
    /// DPAPI in machine scope, so that the service, running as SYSTEM, can read what the manager
    /// stored. The second argument is the entropy; the same one has to be given to decrypt.
    /// </summary>
    internal static class CryptographyHelper
    {
        public static string EncryptString(string text, string entropy)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(entropy), DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Throws on null, on text that isn't Base64 and on data protected elsewhere or with another
        /// entropy.
        /// </summary>
        public static string DecryptString(string text, string entropy)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), Encoding.UTF8.GetBytes(entropy), DataProtectionScope.LocalMachine));
        }
    }
}
