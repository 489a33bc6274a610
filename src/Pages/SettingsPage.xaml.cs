/*
 * Code-behind for the settings page: clicking either entry navigates the hosting frame to its
 * sub-page and hands over the same DataContext, so the sub-page edits the same view model.
 */
using ModernWpf.Controls;
using System.Windows.Input;

namespace DuoManager.Pages
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        private void ProcessPatchingTargets_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new ProcessPatchingTargetsPage() { DataContext = DataContext });
        }

        private void SandboxForwardedPorts_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SandboxForwardedPortsPage() { DataContext = DataContext });
        }
    }
}
