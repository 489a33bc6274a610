using System;
using System.Windows.Input;

namespace DuoManager.ViewModels
{
    /// <summary>
    /// An ICommand that runs a given action, and is enabled when an optional predicate allows it.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private Action mExecute;

        private Func<bool> mCanExecute;

        private RelayCommand toggleServiceAutoStart;

        private Func<bool> canToggleServiceAutoStart;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            mExecute = execute;
            mCanExecute = canExecute;
        }

        public RelayCommand(RelayCommand toggleServiceAutoStart, Func<bool> canToggleServiceAutoStart)
        {
            this.toggleServiceAutoStart = toggleServiceAutoStart;
            this.canToggleServiceAutoStart = canToggleServiceAutoStart;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate, the command is always enabled.
            return mCanExecute == null || mCanExecute();
        }

        public void Execute(object parameter)
        {
            mExecute();
        }

        /// <summary>
        /// Call this when the predicate's inputs change, so WPF checks CanExecute again.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
