/*
 * A WPF validation rule that accepts an instance name made only of ASCII letters and digits.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DuoManager.ViewModels.ValidationRules
{
    internal class InstanceNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            //NOTE: A-Z, a-z, 0-9 valid; no whitespaces, no non english characters!
            Regex r = new Regex("^[A-Za-z0-9]+$");
            // The + needs at least one character, so an empty name fails: "Work2" passes, "my pc"
            // fails.
            if (!r.IsMatch(value.ToString()))
            {
                return new ValidationResult(false, "The Instance Name mustn't be empty or contain whitespaces or non-english characters!");
            }
            return ValidationResult.ValidResult;
        }
    }
}
