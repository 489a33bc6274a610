using DuoManager.ViewModels;
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace DuoManager.Tests
{
    /// <summary>
    /// RegistryTest supplies the DuoKey and ServiceKey values and the helpers that read and write
    /// them.
    /// </summary>
    public class SettingsTests : RegistryTest
    {
        [Fact]
        public void EmptyKeyShowsTheDefaults()
        {
            var settings = new MainViewModel();

            // With nothing stored, every setting takes its default. The web UI port defaults to
            // 38299, the same port the OAuth callback uses.
            Assert.Equal(38299U, settings.Port);
            Assert.Equal(3U, settings.Verbosity);
            Assert.True(settings.HostHidIsolation);
            Assert.True(settings.SteamIsolation);
            Assert.False(settings.RestartGPUsOnSandboxShutdown);
            Assert.Equal(settings.MinimumSandboxStorage, settings.SandboxStorage);
            Assert.Equal(settings.MinimumSandboxMemory, settings.SandboxMemory);
            Assert.False(settings.StartWithWindows);
            Assert.False(settings.IsServiceRunning);
            Assert.False(settings.IsPaid);
            Assert.Empty(settings.Instances);
        }

        [Fact]
        public void VerbosityAboveFourReadsAndSavesAsFour()
        {
            // Verbosity is clamped to 4 in both directions: a stored 7 loads as 4, and setting 9
            // writes 4.
            WriteKey(DuoKey, "Verbosity", 7);
            var settings = new MainViewModel();
            Assert.Equal(4U, settings.Verbosity);

            settings.Verbosity = 9;
            Assert.Equal(4, ReadValue(DuoKey, "Verbosity"));
        }

        [Fact]
        public void ChangedSettingsReachTheKeyAndLoadAgain()
        {
            var settings = new MainViewModel();
            // Each setter writes to the key straight away, so no save step comes before the reads
            // below.
            settings.Port = 40000;
            settings.HostHidIsolation = false;
            settings.SteamIsolation = false;
            settings.RestartGPUsOnSandboxShutdown = true;
            settings.SandboxStorage = 100;

            Assert.Equal(40000, ReadValue(DuoKey, "Port"));
            // Booleans are stored as DWORD 0 or 1.
            Assert.Equal(0, ReadValue(DuoKey, "HostHidIsolation"));
            Assert.Equal(0, ReadValue(DuoKey, "SteamIsolation"));
            Assert.Equal(1, ReadValue(DuoKey, "RestartGPUsOnSandboxShutdown"));
            Assert.Equal(100, ReadValue(DuoKey, "SandboxStorage"));

            var reloaded = new MainViewModel();
            Assert.Equal(40000U, reloaded.Port);
            Assert.False(reloaded.HostHidIsolation);
            Assert.True(reloaded.RestartGPUsOnSandboxShutdown);
            Assert.Equal(100U, reloaded.SandboxStorage);
        }

        [Fact]
        public void StartWithWindowsWritesTheServiceStartTypeOnlyWhenTheServiceExists()
        {
            // If the service key is absent, the setter must not create it.
            new MainViewModel().StartWithWindows = true;
            Assert.False(KeyExists(ServiceKey));

            // These are Windows service start types: 3 is manual start and 2 is automatic. Only 2
            // reads as StartWithWindows.
            WriteKey(ServiceKey, "Start", 3);
            var settings = new MainViewModel();
            Assert.False(settings.StartWithWindows);

            settings.StartWithWindows = true;
            Assert.Equal(2, ReadValue(ServiceKey, "Start"));
            Assert.True(new MainViewModel().StartWithWindows);

            settings.StartWithWindows = false;
            Assert.Equal(3, ReadValue(ServiceKey, "Start"));
        }

        [Fact]
        public void ProcessPatchingFollowsTheCompatibilityLayerWhateverTheKeyHeld()
        {
            // This machine has no application compatibility layer.
            WriteKey(DuoKey, "EnableProcessPatching", 1);

            Assert.False(new MainViewModel().EnableProcessPatching);
            // Loading overwrites the stored value, so the key ends up matching what the view model
            // shows.
            Assert.Equal(0, ReadValue(DuoKey, "EnableProcessPatching"));
        }

        [Fact]
        public async Task WebUIStatusFollowsWhetherThePortAnswers()
        {
            var settings = new MainViewModel();
            // A free port keeps the test from reaching a real service on the default port.
            settings.Port = (uint)FreePort();

            // Any status counts as online, an error one too.
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{settings.Port}/");
                listener.Start();
                listener.BeginGetContext(result =>
                {
                    HttpListenerContext context = listener.EndGetContext(result);
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }, null);

                // The check completes asynchronously, so the flag is polled for up to 5 s (100 ×
                // 50 ms).
                settings.UpdateWebUIStatus(null, EventArgs.Empty);
                for (int i = 0; i < 100 && !settings.WebUIOnline; i++)
                    await Task.Delay(50);
                Assert.True(settings.WebUIOnline);
                Assert.True(settings.OpenWebUICommand.CanExecute(null));
                Assert.Null(settings.WebUICommandToolTip);
            }

            // The listener is disposed by now, so nothing answers on the port.
            settings.UpdateWebUIStatus(null, EventArgs.Empty);
            for (int i = 0; i < 100 && settings.WebUIOnline; i++)
                await Task.Delay(50);
            Assert.False(settings.WebUIOnline);
            Assert.False(settings.OpenWebUICommand.CanExecute(null));
            Assert.Equal("Service isn't running", settings.WebUICommandToolTip);
        }
    }
}
