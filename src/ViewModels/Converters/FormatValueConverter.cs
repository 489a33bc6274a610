/*
 * A multi-binding converter that formats the first bound value with a format string taken from the
 * second. It works one way only and is handed to XAML as a single shared instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace DuoManager.ViewModels.Converters
{
    public class FormatValueConverter : MarkupExtension, IMultiValueConverter
    {
        private static FormatValueConverter mInstance;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything but exactly two non-null values gives UnsetValue, so the binding falls back
            // to its fallback value.
            if (values.Length != 2 || values[0] == null || values[1] == null)
                return DependencyProperty.UnsetValue;

            var format = values[1] as string;
            // For example, values {3.5, "{0:F1} GB"} give "3.5 GB", formatted with the binding's
            // culture.
            if (format != null)
                return string.Format(culture, format, values[0]);

            // If the second value is not a string, the first value's plain text is shown.
            return values[0].ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // No format string can be undone, so converting back is refused.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (mInstance == null)
                mInstance = new FormatValueConverter();
            return mInstance;
        }
    }
}
