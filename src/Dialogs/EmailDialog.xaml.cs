/*
 * A dialog that asks for an e-mail address: Email is bound through DataContext, and each text
 * change runs EmailAddressValidationRule on the box's text, enabling the primary button only while
 * the address is valid.
 */
using DuoManager.ViewModels.ValidationRules;
using ModernWpf.Controls;
using System.Windows.Controls;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for EmailDialog.xaml
    /// </summary>
    public partial class EmailDialog : ContentDialog
    {
        public EmailDialog()
        {
            InitializeComponent();
            // With the dialog as its own DataContext, the XAML bindings reach Email directly.
            DataContext = this;
            // The primary button stays disabled until the address passes EmailAddressValidationRule.
            IsPrimaryButtonEnabled = false;
        }

        public string Email { get; set; } = string.Empty;

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            EmailAddressValidationRule validationRule = new EmailAddressValidationRule();
            IsPrimaryButtonEnabled = validationRule.Validate(EmailTextBox.Text, null) == ValidationResult.ValidResult;
        }
    }
}
