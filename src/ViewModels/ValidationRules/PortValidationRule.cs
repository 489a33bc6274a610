/*
 * A WPF validation rule that accepts a port number from 1029 to 65514 inclusive.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace DuoManager.ViewModels.ValidationRules
{
    public class PortValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ushort port = 0;
            try
            {
                // Empty text leaves the port at 0, which then fails the range check.
                if (((string)value).Length > 0)
                    port = ushort.Parse((String)value);
            } catch (Exception)
            {
                // Non-numeric text and numbers above 65535 fail ushort.Parse and land here.
                return new ValidationResult(false, "Please enter a valid port.");
            }
            // 0x405 is 1029 and 0xFFEA is 65514: "80" fails, while "8080" passes.
            if (port < 0x405 || port > 0xFFEA)
            {
                return new ValidationResult(false, "Please enter a valid port.");
            }
            return ValidationResult.ValidResult;
        }
    }
}
