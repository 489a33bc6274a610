/*
 * Lists the subkeys of one registry key in the 64-bit view as view models, built by a callback.
 * The observable Keys collection is the shared state that bindings show. LoadKeys rebuilds it from
 * the registry, SaveKeys writes each item back through its Save, and DeleteKey removes a subkey
 * tree.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;

namespace DuoManager.ViewModels
{
    internal class RegistryKeyEnumeratorViewModel : BaseViewModel
    {
        private RegistryHive _Hive;

        public RegistryHive Hive { get => _Hive; protected set { _Hive = value; } }

        private string _KeyName;

        public string KeyName { get => _KeyName; protected set { _KeyName = value; } }

        /// <summary>
        /// Returns the item built from a subkey, or null to skip that subkey; with no callback,
        /// nothing is loaded.
        /// </summary>
        private Func<RegistryKey, RegistryKeyViewModel> KeyLoadCallback;

        public ObservableCollection<RegistryKeyViewModel> Keys { get => _Keys; protected set { _Keys = value; } }

        private ObservableCollection<RegistryKeyViewModel> _Keys = new ObservableCollection<RegistryKeyViewModel>();

        /// <summary>
        /// The list is loaded at once, so the callback must be ready to run when the constructor is
        /// called.
        /// </summary>
        public RegistryKeyEnumeratorViewModel(RegistryHive hive, string keyName, Func<RegistryKey, RegistryKeyViewModel> keyLoadCallback, object tag = null)
        {
            Hive = hive;
            KeyName = keyName;
            KeyLoadCallback = keyLoadCallback;
            LoadKeys();
        }

        public void LoadKeys()
        {
            // The list is cleared first so a reload mirrors the registry; if the parent key is
            // missing, the list stays empty.
            Keys.Clear();
            using (var root = RegistryKey.OpenBaseKey(Hive, RegistryView.Registry64))
            {
                using (var parent = root.OpenSubKey(KeyName))
                {
                    if (parent == null)
                        return;
                    foreach (var child in parent.GetSubKeyNames())
                    {
                        // The subkey is read-only and disposed right after the callback, so an
                        // item must read everything it needs before returning.
                        using (var subKey = parent.OpenSubKey(child))
                        {
                            if (subKey == null)
                                continue;
                            if (KeyLoadCallback != null)
                            {
                                var item = KeyLoadCallback(subKey);
                                if (item != null)
                                    Keys.Add(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the parent key if it is missing and writes each item into a subkey named by its
        /// Name; subkeys with no matching item are left alone.
        /// </summary>
        public void SaveKeys()
        {
            using (var root = RegistryKey.OpenBaseKey(Hive, RegistryView.Registry64))
            {
                using (var parent = root.CreateSubKey(KeyName))
                {
                    if (parent == null)
                        return;
                    foreach (var i in Keys)
                    {
                        using (var subKey = parent.CreateSubKey(i.Name))
                        {
                            if (subKey == null)
                                continue;
                            i.Save(subKey);
                        }
                    }
                }
            }
        }

        public void DeleteKey(RegistryKeyViewModel key)
        {
            DeleteKey(key.Name);
        }

        /// <summary>
        /// Only the registry is changed; the caller must remove the item from Keys.
        /// DeleteSubKeyTree throws if the named subkey does not exist.
        /// </summary>
        public void DeleteKey(string key)
        {
            using (var root = RegistryKey.OpenBaseKey(Hive, RegistryView.Registry64))
            {
                // Opened writable, since removing a subkey needs write access to its parent.
                using (var parent = root.OpenSubKey(KeyName, true))
                {
                    if (parent == null)
                        return;
                    parent.DeleteSubKeyTree(key);
                }
            }
        }
    }
}
