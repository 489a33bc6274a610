using ModernWpf.Controls;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for ProgressRingDialog.xaml
    /// </summary>
    public partial class ProgressRingDialog : ContentDialog
    {
        public ProgressRingDialog()
        {
            InitializeComponent();
        }
    }
}
