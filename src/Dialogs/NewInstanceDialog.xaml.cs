/*
 * Code-behind for a dialog whose primary button stays disabled until the text in
 * InstanceNameTextBox passes InstanceNameValidationRule, checked again on every text change.
 */
using DuoManager.ViewModels.ValidationRules;
using Microsoft.VisualBasic;
using ModernWpf.Controls;
using System.Windows.Controls;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for NewInstanceDialog.xaml
    /// </summary>
    public partial class NewInstanceDialog : ContentDialog
    {
        public NewInstanceDialog()
        {
            InitializeComponent();
            // Starts disabled, because validation first runs only when the text changes.
            IsPrimaryButtonEnabled = false;
        }

        private void InstanceNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            InstanceNameValidationRule validationRule = new InstanceNameValidationRule();
            // Passes a null culture, and enables the button only when the result equals
            // ValidationResult.ValidResult.
            IsPrimaryButtonEnabled = validationRule.Validate(InstanceNameTextBox.Text, null) == ValidationResult.ValidResult;
        }
    }
}
