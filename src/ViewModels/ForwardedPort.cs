/*
 * Keeps one forwarded port in step with its key under HKLM in the 64-bit registry view. Each
 * setter raises PropertyChanged, then writes its value to the key named by Name, creating the key
 * if needed. Load rebuilds an instance from an existing key. Because Load goes through the
 * setters, it writes back every value it read. Save writes all four values into a key the caller
 * supplies. The unforward command hands the instance to the main window's MainViewModel for
 * removal.
 */
using Microsoft.Win32;
using System.Linq;
using System.Windows;

namespace DuoManager.ViewModels
{
    /// <summary>
    /// One port forwarded into the sandbox, stored under SOFTWARE\Duo\ForwardedPorts\&lt;Name&gt;.
    /// Each property setter writes straight to the registry, so Name has to be set first.
    /// </summary>
    internal class ForwardedPort : RegistryKeyViewModel
    {
        private string _Description;

        public string Description
        {
            get => _Description;
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
                WriteValue("Description", value, RegistryValueKind.String);
            }
        }

        private string _Protocol;

        /// <summary>
        /// TCP or UDP.
        /// </summary>
        public string Protocol
        {
            get => _Protocol;
            set
            {
                _Protocol = value;
                OnPropertyChanged("Protocol");
                WriteValue("Protocol", value, RegistryValueKind.String);
            }
        }

        private uint _HostPort;

        public uint HostPort
        {
            get => _HostPort;
            set
            {
                _HostPort = value;
                OnPropertyChanged("HostPort");
                WriteValue("HostPort", value, RegistryValueKind.DWord);
            }
        }

        private uint _SandboxPort;

        public uint SandboxPort
        {
            get => _SandboxPort;
            set
            {
                _SandboxPort = value;
                OnPropertyChanged("SandboxPort");
                WriteValue("SandboxPort", value, RegistryValueKind.DWord);
            }
        }

        public RelayCommand UnforwardPortCommand { get; private set; }

        public ForwardedPort()
        {
            UnforwardPortCommand = new RelayCommand(() => UnforwardPort());
        }

        private void UnforwardPort()
        {
            // The main window's DataContext must be a MainViewModel, or this cast throws.
            var vm = (MainViewModel)Application.Current.MainWindow.DataContext;
            vm.UnforwardPort(this);
        }

        private void WriteValue(string valueName, object value, RegistryValueKind valueKind)
        {
            // Opening the 64-bit view explicitly makes a 32-bit process write to the same key as a
            // 64-bit one, instead of being redirected under WOW6432Node.
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var key = root.CreateSubKey($@"SOFTWARE\Duo\ForwardedPorts\{Name}"))
                {
                    if (key != null)
                        Save(key, valueName, value, valueKind);
                }
            }
        }

        private static void Save(RegistryKey key, string valueName, object value, RegistryValueKind valueKind)
        {
            // Passing false makes a missing value a no-op instead of an exception; the value is
            // then written fresh with the given kind.
            key.DeleteValue(valueName, false);
            key.SetValue(valueName, value, valueKind);
        }

        /// <summary>
        /// A key missing a value, or with a port that doesn't parse, is skipped as malformed.
        /// </summary>
        public static ForwardedPort Load(RegistryKey key)
        {
            var description = key.GetValue("Description");
            var protocol = key.GetValue("Protocol");
            var hostPort = key.GetValue("HostPort");
            var sandboxPort = key.GetValue("SandboxPort");
            if (description == null || protocol == null || hostPort == null || sandboxPort == null)
                return null;
            // Going through ToString accepts a DWORD, which GetValue returns as an int, as well as
            // a numeric string. A DWORD at or above 2^31 reads back as a negative int, e.g. -1,
            // which fails to parse as uint, so the key is skipped.
            if (!uint.TryParse(hostPort.ToString(), out uint iHostPort) || !uint.TryParse(sandboxPort.ToString(), out uint iSandboxPort))
                return null;

            var vm = new ForwardedPort();
            // Name must be set first, because each later setter writes to the key path built from
            // Name. For example, a key ending in ForwardedPorts\Web gives Web.
            vm.Name = key.Name.Split('\\').Last();
            vm.Description = description.ToString();
            vm.Protocol = protocol.ToString();
            vm.HostPort = iHostPort;
            vm.SandboxPort = iSandboxPort;
            return vm;
        }

        /// <summary>
        /// Unlike the setters, this writes into the key it is given and leaves the fields and
        /// PropertyChanged untouched.
        /// </summary>
        public override void Save(RegistryKey key)
        {
            Save(key, "Description", Description, RegistryValueKind.String);
            Save(key, "Protocol", Protocol, RegistryValueKind.String);
            Save(key, "HostPort", HostPort, RegistryValueKind.DWord);
            Save(key, "SandboxPort", SandboxPort, RegistryValueKind.DWord);
        }
    }
}
