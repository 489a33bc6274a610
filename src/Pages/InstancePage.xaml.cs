using DuoManager.ViewModels;
using ModernWpf.Controls;
using System.Windows;
using System.Windows.Input;

namespace DuoManager.Pages
{
    /// <summary>
    /// Interaction logic for InstancePage.xaml
    /// </summary>
    public partial class InstancePage : Page
    {
        public InstancePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox can't be bound, so the box is filled from the instance here and copied
        /// back on every change.
        /// </summary>
        private void UserPasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is Instance instance)
                UserPasswordBox.Password = instance.Password ?? string.Empty;
        }

        private void UserPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is Instance instance && instance.Password != UserPasswordBox.Password)
                instance.Password = UserPasswordBox.Password;
        }

        private void AutoStartApplications_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new AutoStartApplicationsPage() { DataContext = DataContext });
        }
    }
}
