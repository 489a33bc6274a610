using ModernWpf.Controls;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for ConfirmationDialog.xaml
    /// </summary>
    public partial class ConfirmationDialog : ContentDialog
    {
        /// <summary>
        /// Callers set the content, the title and the primary button that confirms.
        /// </summary>
        public ConfirmationDialog()
        {
            InitializeComponent();
        }
    }
}
