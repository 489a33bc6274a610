/*
 * Dialog that acts as its own binding source, exposing Email and VerificationCode with change
 * notifications so XAML bindings update. The primary button is enabled only while the text box
 * text exactly matches VerificationCode.
 */
using ModernWpf.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for VerificationCodeDialog.xaml
    /// </summary>
    public partial class VerificationCodeDialog : ContentDialog, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _Email = string.Empty;
        private string _VerificationCode = string.Empty;

        public VerificationCodeDialog()
        {
            InitializeComponent();
            // Lets XAML bindings resolve against this dialog's own Email and VerificationCode
            // properties.
            DataContext = this;
        }
        public VerificationCodeDialog(string email) : this()
        {
            // Goes through the property setter, so a PropertyChanged notification is raised for
            // Email.
            Email = email;
        }

        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string VerificationCode
        {
            get
            {
                return _VerificationCode;
            }
            set
            {
                _VerificationCode = value;
                OnPropertyChanged(nameof(VerificationCode));
            }
        }

        private void VerificationCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Uses an ordinal comparison, so "123456" matches only "123456" exactly. If
            // VerificationCode is still empty, an empty box also enables the button.
            IsPrimaryButtonEnabled = string.Equals(VerificationCode, ((TextBox)sender).Text);
        }
    }
}
