using System;
using System.Runtime.InteropServices;

namespace DuoManager.Helpers
{
    internal static class CredentialChecker
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;

        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Logs the local account on; returns 0 when the credentials are valid, else the Win32
        /// error, e.g. 1326 for a wrong password or 1909 for a locked account.
        /// </summary>
        public static int ValidateCredentials(string userName, string password)
        {
            if (!LogonUser(userName, ".", password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out IntPtr token))
                return Marshal.GetLastWin32Error();

            CloseHandle(token);
            return 0;
        }
    }
}
