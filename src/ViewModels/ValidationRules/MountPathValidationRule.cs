using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DuoManager.ViewModels.ValidationRules
{
    /// <summary>
    /// Accepts either:
    ///   A: through Z: excluding C:   – a simple drive
    ///   C:\&lt;path&gt;              – a path on C: that has at least one subfolder (no trailing backslash)
    /// </summary>
    public class MountPathValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The direct cast throws if value is not a string. For example, "D:" and "C:\Data"
            // pass, while "C:" and "C:\" fail.
            string toTest = (string)value;

            // Simple drive letter (A–B, D–Z)
            const string simpleDrivePattern = @"^(?![Cc]:$)[A-Za-z]:$";
            // C:\ followed by at least one component; no trailing backslash
            const string cPathPattern = @"^C:\\[^\\\/:\*\?\""<>\|]+(\\[^\\\/:\*\?\""<>\|]+)*$";

            if (Regex.IsMatch(toTest, simpleDrivePattern) || Regex.IsMatch(toTest, cPathPattern))
                return ValidationResult.ValidResult;

            return new ValidationResult(false,
                "Enter a drive (A: to Z:, excluding C:) or a C:\\ path with at least one subfolder (no trailing backslash).");
        }
    }
}
