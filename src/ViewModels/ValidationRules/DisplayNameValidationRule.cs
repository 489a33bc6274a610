/*
 * A WPF validation rule that accepts a display name only if it is not blank and has no leading or
 * trailing whitespace.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DuoManager.ViewModels.ValidationRules
{
    internal class DisplayNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string str = value?.ToString();
            string trim = str?.Trim();
            // Trimming must remove nothing: " Bob" fails because its length is 4 but its trimmed
            // length is 3.
            if(str.Length == trim.Length &&
               !string.IsNullOrWhiteSpace(trim))
            {
                return ValidationResult.ValidResult;
            } else {
                return new ValidationResult(false, "The Display Name mustn't be empty or contain leading or trailing whitespaces!");
            }
        }
    }
}
