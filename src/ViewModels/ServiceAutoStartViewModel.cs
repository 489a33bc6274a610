/*
 * Shows and sets whether a Windows service starts automatically, through the Start value of its
 * key under HKLM\SYSTEM\CurrentControlSet\Services. Start value 2 (automatic) reads as enabled.
 * Saving writes 2 or 3 (manual). Changing Enabled only updates the property; SaveValue must be
 * called to persist it.
 */
using Microsoft.Win32;

namespace DuoManager.ViewModels
{
    internal class ServiceAutoStartViewModel : BaseViewModel
    {
        private string _ServiceName;

        public string ServiceName { get => _ServiceName; protected set { _ServiceName = value; } }

        private bool _Enabled;

        public bool Enabled { get => _Enabled; set { _Enabled = value; OnPropertyChanged("Enabled"); } }

        public ServiceAutoStartViewModel(string serviceName)
        {
            ServiceName = serviceName;
            LoadValue();
        }

        public void LoadValue()
        {
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var key = root.OpenSubKey($"SYSTEM\\CurrentControlSet\\Services\\{ServiceName}"))
                {
                    if (key != null)
                    {
                        // A missing Start counts as 3 and so as disabled. Values such as 0, 1 or 4
                        // also read as disabled, and saving them writes 3. The cast requires a
                        // DWORD value.
                        int value = (int)key.GetValue("Start", 3);
                        Enabled = value == 2;
                        return;
                    }
                }
            }
            // A missing service key reads as disabled.
            Enabled = false;
        }

        public void SaveValue()
        {
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Opened writable but never created, so nothing is written for a service key that
                // does not exist.
                using (var key = root.OpenSubKey($"SYSTEM\\CurrentControlSet\\Services\\{ServiceName}", true))
                {
                    if (key != null)
                    {
                        //NOTE: For some reason the registry value doesn't get updated if the data type changed!
                        //      We delete faster than Windows can, so before setting the new value, we delete the old one.
                        key.DeleteValue("Start", false);
                        key.SetValue("Start", Enabled ? 2 : 3, RegistryValueKind.DWord);
                    }
                }
            }
        }
    }
}
