using ModernWpf.Controls;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for NotificationDialog.xaml
    /// </summary>
    public partial class NotificationDialog : ContentDialog
    {
        /// <summary>
        /// Callers fill Message and set the title and the primary button.
        /// </summary>
        public NotificationDialog()
        {
            InitializeComponent();
        }
    }
}
