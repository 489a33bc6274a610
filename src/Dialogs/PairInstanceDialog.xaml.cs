/*
 * Code-behind for a ModernWpf content dialog that does nothing beyond loading the content defined
 * in its XAML.
 */
using ModernWpf.Controls;
using System.Windows.Controls;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for PairInstanceDialog.xaml
    /// </summary>
    public partial class PairInstanceDialog : ContentDialog
    {
        public PairInstanceDialog()
        {
            InitializeComponent();
        }
    }
}
