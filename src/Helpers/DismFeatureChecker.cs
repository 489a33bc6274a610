/*
 * Tells whether a Windows optional feature is installed on the running system by opening a DISM
 * session on the online image and reading the feature's state. IsFeatureEnabled caches each answer
 * per feature name, ignoring case, for the process's life. False answers from failures are cached
 * too. QueryFeatureEnabled calls DISM in a fixed order: initialize, open the session, then get the
 * info. It then frees the info, closes the session and shuts down. Each release sits in a finally,
 * so an early return still undoes every step that succeeded.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace DuoManager.Helpers
{
    /// <summary>
    /// Asks the DISM API for the state of a Windows optional feature on the running system.
    /// </summary>
    internal static class DismFeatureChecker
    {
        /// <summary>
        /// As the image path, this DISM constant selects the running Windows installation rather
        /// than an offline image.
        /// </summary>
        private const string DISM_ONLINE_IMAGE = "DISM_{53BFAE52-B167-4E2F-A258-0A37B57FF845}";

        private const int DismLogErrors = 0;

        private const int DismPackageNone = 0;

        /// <summary>
        /// Only this state counts as enabled; any other state value gives false.
        /// </summary>
        private const int DismStateInstalled = 4;

        // The answer is kept for the process's life: SandboxedToolTip asks every second.
        private static readonly ConcurrentDictionary<string, bool> _Enabled = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        [DllImport("dismapi.dll", CharSet = CharSet.Unicode)]
        private static extern int DismInitialize(int logLevel, string logFilePath, string scratchDirectory);

        [DllImport("dismapi.dll", CharSet = CharSet.Unicode)]
        private static extern int DismOpenSession(string imagePath, string windowsDirectory, string systemDrive, out uint session);

        [DllImport("dismapi.dll", CharSet = CharSet.Unicode)]
        private static extern int DismGetFeatureInfo(uint session, string featureName, string identifier, int packageIdentifier, out IntPtr featureInfo);

        [DllImport("dismapi.dll")]
        private static extern int DismDelete(IntPtr dismStructure);

        [DllImport("dismapi.dll")]
        private static extern int DismCloseSession(uint session);

        [DllImport("dismapi.dll")]
        private static extern int DismShutdown();

        /// <summary>
        /// False on any failure, e.g. without administrator rights.
        /// </summary>
        public static bool IsFeatureEnabled(string featureName)
        {
            // If two threads ask for the same uncached name at once, GetOrAdd can run
            // QueryFeatureEnabled for both, but only one result is kept.
            return _Enabled.GetOrAdd(featureName, QueryFeatureEnabled);
        }

        private static bool QueryFeatureEnabled(string featureName)
        {
            try
            {
                // Only negative HRESULTs are failures; zero and other success codes go on.
                if (DismInitialize(DismLogErrors, null, null) < 0)
                    return false;

                try
                {
                    if (DismOpenSession(DISM_ONLINE_IMAGE, null, null, out uint session) < 0)
                        return false;

                    try
                    {
                        if (DismGetFeatureInfo(session, featureName, null, DismPackageNone, out IntPtr featureInfo) < 0)
                            return false;

                        // DismFeatureInfo is packed to 1 byte: FeatureName (a pointer), then FeatureState.
                        int state = Marshal.ReadInt32(featureInfo, IntPtr.Size);
                        // The structure is freed only after its state has been copied out, because
                        // the memory is DISM's.
                        DismDelete(featureInfo);
                        return state == DismStateInstalled;
                    }
                    finally
                    {
                        DismCloseSession(session);
                    }
                }
                finally
                {
                    DismShutdown();
                }
            }
            catch
            {
                // This also catches a missing dismapi.dll or entry point, which throws instead of
                // returning an HRESULT.
                return false;
            }
        }
    }
}
