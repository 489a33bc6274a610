using DuoManager.ViewModels;
using Microsoft.Win32;
using System.Linq;
using Xunit;

namespace DuoManager.Tests
{
    public class RegistryListTests : RegistryTest
    {
        [Fact]
        public void ProcessPatchingTargetsLoadUnderTheHashOfTheirPathAndAreRemoved()
        {
            const string imagePath = @"C:\Games\game.exe";
            string keyName = ProcessPatchingTarget.HashKeyName(imagePath);
            WriteKey($@"{DuoKey}\ProcessPatchingTargets\{keyName}", "ImagePath", imagePath);
            WriteKey($@"{DuoKey}\ProcessPatchingTargets\nopath", "Other", "x");

            var settings = new MainViewModel();
            var target = Assert.IsType<ProcessPatchingTarget>(Assert.Single(settings.ProcessPatchingTargets));
            Assert.Equal(keyName, target.Name);
            Assert.Equal(imagePath, target.ImagePath);
            Assert.Equal("0cc175b9c0f1b6a831c399e269772661", ProcessPatchingTarget.HashKeyName("a"));

            settings.RemoveProcessPatchingTarget(target);
            Assert.Empty(settings.ProcessPatchingTargets);
            Assert.False(KeyExists($@"{DuoKey}\ProcessPatchingTargets\{keyName}"));
        }

        [Fact]
        public void SharedDirectoriesLoadWithWritableFromReadOnlyAndAreUnshared()
        {
            WriteKey($@"{DuoKey}\SharedDirectories\writable", "HostDirectory", @"D:\Data", "SandboxDirectory", "D:", "ReadOnly", 0);
            WriteKey($@"{DuoKey}\SharedDirectories\readonly", "HostDirectory", @"E:\Media", "SandboxDirectory", @"C:\Media", "ReadOnly", 1);
            WriteKey($@"{DuoKey}\SharedDirectories\nosandbox", "HostDirectory", @"F:\", "ReadOnly", 0);

            var settings = new MainViewModel();
            var directories = settings.SharedDirectories.Cast<SharedDirectory>().OrderBy(d => d.Name).ToList();
            Assert.Equal(new[] { "readonly", "writable" }, directories.Select(d => d.Name));
            Assert.False(directories[0].Writable);
            Assert.Equal(@"C:\Media", directories[0].SandboxDirectory);
            Assert.True(directories[1].Writable);

            directories[0].Writable = true;
            Assert.Equal(0, ReadValue($@"{DuoKey}\SharedDirectories\readonly", "ReadOnly"));
            directories[1].Writable = false;
            Assert.Equal(1, ReadValue($@"{DuoKey}\SharedDirectories\writable", "ReadOnly"));

            settings.UnshareFolder(directories[1]);
            Assert.Equal("readonly", Assert.Single(settings.SharedDirectories).Name);
            Assert.False(KeyExists($@"{DuoKey}\SharedDirectories\writable"));
        }

        [Fact]
        public void ForwardedPortsLoadSkippingMalformedKeysAndAreUnforwarded()
        {
            WriteKey($@"{DuoKey}\ForwardedPorts\web", "Description", "Web", "Protocol", "TCP", "HostPort", 8080, "SandboxPort", 80);
            WriteKey($@"{DuoKey}\ForwardedPorts\noprotocol", "Description", "Game", "HostPort", 27015, "SandboxPort", 27015);
            WriteKey($@"{DuoKey}\ForwardedPorts\badport", "Description", "Voice", "Protocol", "UDP", "HostPort", "many", "SandboxPort", 9987);

            var settings = new MainViewModel();
            var port = Assert.IsType<ForwardedPort>(Assert.Single(settings.ForwardedPorts));
            Assert.Equal("web", port.Name);
            Assert.Equal("Web", port.Description);
            Assert.Equal("TCP", port.Protocol);
            Assert.Equal(8080U, port.HostPort);
            Assert.Equal(80U, port.SandboxPort);

            port.SandboxPort = 8000;
            Assert.Equal(8000, ReadValue($@"{DuoKey}\ForwardedPorts\web", "SandboxPort"));

            settings.UnforwardPort(port);
            Assert.Empty(settings.ForwardedPorts);
            Assert.False(KeyExists($@"{DuoKey}\ForwardedPorts\web"));
        }

        [Fact]
        public void AutoStartApplicationsLoadFromTheirInstanceKey()
        {
            // Mono keeps registry key names in lower case.
            const string collection = @"software\duo\instances\gaming\autostartapplications";
            WriteKey($@"{collection}\steam", "ApplicationPath", @"C:\Steam\steam.exe", "Arguments", "-bigpicture", "RunAsSystem", 1);
            WriteKey($@"{collection}\tool", "ApplicationPath", @"C:\Tools\tool.exe", "Arguments", "");
            WriteKey($@"{collection}\nopath", "Arguments", "-x");

            var applications = new RegistryKeyEnumeratorViewModel(RegistryHive.LocalMachine, collection, AutoStartApplication.Load);
            var loaded = applications.Keys.Cast<AutoStartApplication>().OrderBy(a => a.Name).ToList();
            Assert.Equal(new[] { "steam", "tool" }, loaded.Select(a => a.Name));
            Assert.Equal(@"C:\Steam\steam.exe", loaded[0].ApplicationPath);
            Assert.Equal("-bigpicture", loaded[0].Arguments);
            Assert.True(loaded[0].RunAsSystem);
            Assert.False(loaded[1].RunAsSystem);

            // Edits go back to the key the application came from.
            loaded[1].Arguments = "--quiet";
            Assert.Equal("--quiet", ReadValue($@"{collection}\tool", "Arguments"));
        }
    }
}
