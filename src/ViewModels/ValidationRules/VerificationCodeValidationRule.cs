/*
 * A WPF validation rule that accepts a verification code of exactly six lowercase letters or
 * digits.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DuoManager.ViewModels.ValidationRules
{
    internal class VerificationCodeValidationRule : ValidationRule
    {
        private static readonly Regex _codeRegex =
            new Regex(@"^[a-z0-9]{6}$", RegexOptions.Compiled);

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                return new ValidationResult(false, "Verification code cannot be empty.");

            // Trimmed first, so " abc123 " passes.
            string code = value.ToString().Trim();
            // The regex has no IgnoreCase, so "ABC123" fails.
            if (!_codeRegex.IsMatch(code))
                return new ValidationResult(
                    false,
                    "Verification code must be exactly 6 lowercase letters or digits.");

            return ValidationResult.ValidResult;
        }
    }
}
