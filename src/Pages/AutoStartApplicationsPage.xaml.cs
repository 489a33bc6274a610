/*
 * Code-behind for a ModernWpf page; pressing the mouse on its instance-settings element opens an
 * InstancePage.
 */
using ModernWpf.Controls;
using System.Windows.Input;

namespace DuoManager.Pages
{
    /// <summary>
    /// Interaction logic for AutoStartApplicationsPage.xaml
    /// </summary>
    public partial class AutoStartApplicationsPage : Page
    {
        public AutoStartApplicationsPage()
        {
            InitializeComponent();
        }

        private void InstanceSettings_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The new page gets this page's DataContext, so both pages work on the same view
            // model.
            NavigationService.Navigate(new InstancePage() { DataContext = DataContext });
        }
    }
}
