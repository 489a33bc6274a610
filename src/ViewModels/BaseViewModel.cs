/*
 * The base for view models: OnPropertyChanged raises PropertyChanged with the given name, and does
 * nothing while no handler is attached.
 */
using System.ComponentModel;

namespace DuoManager.ViewModels
{
    internal class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
