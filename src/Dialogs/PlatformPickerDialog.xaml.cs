/*
 * Lets the user pick Patreon or KoFi: each button stores its choice and closes the dialog with a
 * Primary result, so callers read SelectedPlatform after that result.
 */
using ModernWpf.Controls;
using System.Windows;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for PlatformPickerDialog.xaml
    /// </summary>
    public partial class PlatformPickerDialog : ContentDialog
    {
        public enum Platform
        {
            Patreon, KoFi
        }
        /// <summary>
        /// Stays Patreon, the first enum value, if neither button was clicked.
        /// </summary>
        public Platform SelectedPlatform { get; private set; }
        public PlatformPickerDialog()
        {
            InitializeComponent();
        }

        private void PatreonButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedPlatform = Platform.Patreon;
            Hide(ContentDialogResult.Primary);
        }

        private void KoFiButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedPlatform = Platform.KoFi;
            Hide(ContentDialogResult.Primary);
        }
    }
}
