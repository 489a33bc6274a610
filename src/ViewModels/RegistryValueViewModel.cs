using Microsoft.Win32;

namespace DuoManager.ViewModels
{
    /// <summary>
    /// Binds one registry value in the 64-bit view, with a fallback default. The constructor loads
    /// the value at once. The typed StringValue and DWordValue views set the same Value and raise
    /// change notices for each other. Nothing reaches the registry until SaveValue is called.
    /// </summary>
    internal class RegistryValueViewModel : BaseViewModel
    {
        private RegistryHive _Hive;

        public RegistryHive Hive { get => _Hive; protected set { _Hive = value; } }

        private string _KeyName;

        public string KeyName { get => _KeyName; protected set { _KeyName = value; } }

        private string _ValueName;

        public string ValueName { get => _ValueName; protected set { _ValueName = value; } }

        private RegistryValueKind _ValueKind;

        public RegistryValueKind ValueKind { get => _ValueKind; protected set { _ValueKind = value; } }

        private object _DefaultValue;

        public object DefaultValue { get => _DefaultValue; protected set { _DefaultValue = value; } }

        private object _Value;

        /// <summary>
        /// Protected, but the public StringValue and DWordValue setters both route here.
        /// </summary>
        public object Value { get => _Value; protected set { _Value = value; OnPropertyChanged("Value"); OnPropertyChanged("StringValue"); OnPropertyChanged("DWordValue"); } }

        public string StringValue
        {
            get
            {
                // With no value loaded, the default is returned, so DefaultValue must then be a
                // string or null.
                return Value == null ? (string)DefaultValue : Value.ToString();
            }
            set
            {
                Value = value;
            }
        }

        public uint DWordValue
        {
            get
            {
                // The default must be a boxed uint. A stored DWORD read back as int, e.g. 5,
                // parses to 5. Text that fails to parse, such as "-1", sets result to 0 rather
                // than the default.
                uint result = (uint)DefaultValue;
                if (Value != null)
                    uint.TryParse(Value.ToString(), out result);
                return result;
            }
            set
            {
                Value = value;
            }
        }

        public RegistryValueViewModel(RegistryHive hive, string keyName, string valueName, RegistryValueKind valueKind, object defaultValue)
        {
            Hive = hive;
            KeyName = keyName;
            ValueName = valueName;
            ValueKind = valueKind;
            DefaultValue = defaultValue;
            LoadValue();
        }

        public void LoadValue()
        {
            using (var root = RegistryKey.OpenBaseKey(Hive, RegistryView.Registry64))
            {
                using (var key = root.OpenSubKey(KeyName))
                {
                    if (key != null)
                    {
                        // An existing key with the value missing gives null, so the getters fall
                        // back to DefaultValue.
                        Value = key.GetValue(ValueName);
                        return;
                    }
                }
            }
            Value = DefaultValue;
        }

        /// <summary>
        /// Creates the key if it is missing, then replaces the value with the chosen ValueKind.
        /// </summary>
        public void SaveValue()
        {
            using (var root = RegistryKey.OpenBaseKey(Hive, RegistryView.Registry64))
            {
                using (var key = root.CreateSubKey(KeyName))
                {
                    if (key != null)
                    {
                        //NOTE: For some reason the registry value doesn't get updated if the data type changed!
                        //      We delete faster than Windows can, so before setting the new value, we delete the old one.
                        key.DeleteValue(ValueName, false);
                        // A null Value leaves the registry value deleted.
                        if (Value != null)
                            key.SetValue(ValueName, Value, ValueKind);
                    }
                }
            }
        }
    }
}
