using Microsoft.Win32;
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The tests share HKLM\SOFTWARE\Duo, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DuoManager.Tests
{
    /// <summary>
    /// Base of the tests that write HKLM: each starts without the manager's key and deletes
    /// every key it wrote, SYSTEM included when the service key's test created it.
    /// </summary>
    public abstract class RegistryTest : IDisposable
    {
        protected const string DuoKey = @"SOFTWARE\Duo";

        protected const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\DuoService";

        protected static readonly RegistryKey Hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        private readonly bool _SystemWasAbsent = Hklm.OpenSubKey("SYSTEM") == null;

        protected RegistryTest()
        {
            Hklm.DeleteSubKeyTree(DuoKey, false);
        }

        public virtual void Dispose()
        {
            Hklm.DeleteSubKeyTree(DuoKey, false);
            Hklm.DeleteSubKeyTree(ServiceKey, false);
            if (_SystemWasAbsent)
                Hklm.DeleteSubKeyTree("SYSTEM", false);
        }

        /// <summary>
        /// Creates the key under HKLM and writes the values, given as name and value pairs.
        /// </summary>
        protected static void WriteKey(string path, params object[] namesAndValues)
        {
            using (RegistryKey key = Hklm.CreateSubKey(path))
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
        }

        protected static object ReadValue(string path, string name)
        {
            using (RegistryKey key = Hklm.OpenSubKey(path))
                return key?.GetValue(name);
        }

        protected static bool KeyExists(string path)
        {
            using (RegistryKey key = Hklm.OpenSubKey(path))
                return key != null;
        }

        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
