/*
 * Code-behind for a ModernWpf page; pressing the mouse on its settings element opens a
 * SettingsPage.
 */
using ModernWpf.Controls;
using System.Windows.Input;

namespace DuoManager.Pages
{
    /// <summary>
    /// Interaction logic for SandboxForwardedPortsPage.xaml
    /// </summary>
    public partial class SandboxForwardedPortsPage : Page
    {
        public SandboxForwardedPortsPage()
        {
            InitializeComponent();
        }

        private void Settings_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The new page gets this page's DataContext, so both pages work on the same view
            // model.
            NavigationService.Navigate(new SettingsPage() { DataContext = DataContext });
        }
    }
}
