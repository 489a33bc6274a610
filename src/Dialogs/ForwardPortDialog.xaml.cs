/*
 * A dialog that collects one port forward, with its description, protocol, host port and sandbox
 * port bound to its own properties through DataContext. Each change in either port box checks both
 * boxes against PortValidationRule, so Forward is enabled only while both hold a valid port.
 */
using DuoManager.ViewModels.ValidationRules;
using ModernWpf.Controls;
using System.Windows.Controls;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for ForwardPortDialog.xaml
    /// </summary>
    public partial class ForwardPortDialog : ContentDialog
    {
        public ForwardPortDialog()
        {
            InitializeComponent();
            DataContext = this;
            // Forward stays disabled until both ports pass PortValidationRule.
            IsPrimaryButtonEnabled = false;
        }

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// TCP or UDP.
        /// </summary>
        public string Protocol { get; set; } = "TCP";

        public uint HostPort { get; set; }

        public uint SandboxPort { get; set; }

        private void PortTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            PortValidationRule validationRule = new PortValidationRule();
            // Both boxes are checked on each change, because one handler serves both boxes and one
            // valid port alone must not enable the button.
            IsPrimaryButtonEnabled = validationRule.Validate(HostPortTextBox.Text, null) == ValidationResult.ValidResult && validationRule.Validate(SandboxPortTextBox.Text, null) == ValidationResult.ValidResult;
        }
    }
}
