/*
 * A WPF converter, usable directly as a XAML markup extension, that negates a boolean in both
 * binding directions.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace DuoManager.ViewModels.Converters
{
    class BooleanInverter : MarkupExtension, IValueConverter
    {
        private static BooleanInverter mInstance;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is parsed from its text, so both a bool and the strings "True"/"False"
            // work; other text throws FormatException.
            return !Boolean.Parse(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negating twice restores the original, so the back direction reuses Convert.
            return Convert(value, targetType, parameter, culture);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // XAML gets one shared instance, created lazily on first use.
            if (mInstance == null)
                mInstance = new BooleanInverter();
            return mInstance;
        }
    }
}
