/*
 * Holds one folder shared with the sandbox, stored under
 * HKLM\SOFTWARE\Duo\SharedDirectories\<Name> as HostDirectory, SandboxDirectory and ReadOnly
 * values. Each property setter writes its value to that key at once. Save writes all three into a
 * key given by RegistryKeyEnumeratorViewModel.SaveKeys. Name must be set before the other
 * properties, since each setter builds the key path from it. Unsharing is passed on to the main
 * window's MainViewModel.
 */
using DuoManager.Helpers;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;

namespace DuoManager.ViewModels
{
    internal class SharedDirectory : RegistryKeyViewModel
    {
        private string _HostDirectory;

        public string HostDirectory
        {
            get => _HostDirectory;
            // Writes at once to the subkey named by Name, replacing any earlier HostDirectory
            // value.
            set
            {
                _HostDirectory = value;
                OnPropertyChanged("HostDirectory");

                //Update Registry
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var key = root.CreateSubKey($@"SOFTWARE\Duo\SharedDirectories\{Name}"))
                    {
                        if (key != null)
                        {
                            key.DeleteValue("HostDirectory", false);
                            key.SetValue("HostDirectory", HostDirectory, RegistryValueKind.String);
                        }
                    }
                }
            }
        }

        private string _SandboxDirectory;

        public string SandboxDirectory
        {
            get => _SandboxDirectory;
            // Writes at once to the subkey named by Name, replacing any earlier SandboxDirectory
            // value.
            set
            {
                _SandboxDirectory = value;
                OnPropertyChanged("SandboxDirectory");

                //Update Registry
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var key = root.CreateSubKey($@"SOFTWARE\Duo\SharedDirectories\{Name}"))
                    {
                        if (key != null)
                        {
                            key.DeleteValue("SandboxDirectory", false);
                            key.SetValue("SandboxDirectory", SandboxDirectory, RegistryValueKind.String);
                        }
                    }
                }
            }
        }

        private bool _Writable;

        public bool Writable
        {
            get => _Writable;
            // Stored inverted as the DWORD ReadOnly: a writable folder writes 0, a read-only one
            // writes 1.
            set
            {
                _Writable = value;
                OnPropertyChanged("Writable");

                //Update Registry
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var key = root.CreateSubKey($@"SOFTWARE\Duo\SharedDirectories\{Name}"))
                    {
                        if (key != null)
                        {
                            key.DeleteValue("ReadOnly", false);
                            key.SetValue("ReadOnly", _Writable ? 0 : 1, RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }

        public RelayCommand UnshareFolderCommand { get; private set; }

        public SharedDirectory()
        {
            UnshareFolderCommand = new RelayCommand(() => UnshareFolder());
        }

        private void UnshareFolder()
        {
            // This works only while the main window's DataContext is a MainViewModel; any other
            // type makes the cast throw.
            var vm = (MainViewModel)Application.Current.MainWindow.DataContext;
            vm.UnshareFolder(this);
        }

        /// <summary>
        /// Returns null unless all three values exist and ReadOnly parses as an integer; the
        /// enumerator then skips the subkey.
        /// </summary>
        public static SharedDirectory Load(RegistryKey key)
        {
            var hostDirectory = key.GetValue("HostDirectory");
            var sandboxDirectory = key.GetValue("SandboxDirectory");
            var readOnly = key.GetValue("ReadOnly");
            if (hostDirectory == null || sandboxDirectory == null || readOnly == null)
                return null;
            int iReadOnly = -1;
            // Any nonzero ReadOnly, e.g. 1 or 2, means read-only; only 0 makes the folder
            // writable.
            if (!int.TryParse(readOnly.ToString(), out iReadOnly))
                return null;

            var vm = new SharedDirectory();
            // Name goes first because the following setters write back into the subkey it names. A
            // string ReadOnly of "0" is thus rewritten as DWORD 0.
            vm.Name = key.Name.Split('\\').Last();
            vm.HostDirectory = hostDirectory.ToString();
            vm.SandboxDirectory = sandboxDirectory.ToString();
            vm.Writable = iReadOnly == 0;
            return vm;
        }

        /// <summary>
        /// Writes into the key passed in rather than the path built from Name, replacing each
        /// value.
        /// </summary>
        public override void Save(RegistryKey key)
        {
            key.DeleteValue("HostDirectory", false);
            key.SetValue("HostDirectory", HostDirectory, RegistryValueKind.String);

            key.DeleteValue("SandboxDirectory", false);
            key.SetValue("SandboxDirectory", SandboxDirectory, RegistryValueKind.String);

            key.DeleteValue("ReadOnly", false);
            key.SetValue("ReadOnly", Writable ? 0 : 1, RegistryValueKind.DWord);
        }
    }
}
