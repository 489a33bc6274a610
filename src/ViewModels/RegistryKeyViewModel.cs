using Microsoft.Win32;

namespace DuoManager.ViewModels
{
    /// <summary>
    /// Base for items listed by RegistryKeyEnumeratorViewModel: a subkey Name with change notice,
    /// and a Save that writes the item into a given subkey.
    /// </summary>
    internal abstract class RegistryKeyViewModel : BaseViewModel
    {
        private string _Name;

        public abstract void Save(RegistryKey key);

        public string Name { get => _Name; set { _Name = value; OnPropertyChanged("Name"); } }
    }
}
