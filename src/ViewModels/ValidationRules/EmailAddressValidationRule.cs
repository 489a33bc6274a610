using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DuoManager.ViewModels.ValidationRules
{
    internal class EmailAddressValidationRule : ValidationRule
    {
        private static readonly Regex _emailRegex =
            new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                return new ValidationResult(false, "Email address cannot be empty.");

            // The value is trimmed before matching, so surrounding spaces are accepted.
            string email = value.ToString().Trim();
            if (!_emailRegex.IsMatch(email))
                return new ValidationResult(false, "Invalid email address format.");

            return ValidationResult.ValidResult;
        }
    }
}
