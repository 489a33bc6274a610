/*
 * A WPF converter, usable as a markup extension, that maps a boolean to Visible or Collapsed; the
 * converter parameter "inverse" flips the mapping in both directions.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Markup;

namespace DuoManager.ViewModels.Converters
{
	internal class BooleanVisibilityConverter : MarkupExtension, IValueConverter
	{
        private static BooleanVisibilityConverter mInstance;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value is parsed from its text, so a bool or the strings "True"/"False" are
			// accepted.
			bool val = Boolean.Parse(value.ToString());
			// The parameter is matched case-insensitively, so "Inverse" also flips.
			if (parameter != null && parameter.ToString().Equals("inverse", StringComparison.CurrentCultureIgnoreCase))
				val = !val;
            // False gives Collapsed rather than Hidden, so the element takes no layout space.
            return val ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Visibility visibility = (Visibility)value;
			if (parameter != null && parameter.ToString().Equals("inverse", StringComparison.CurrentCultureIgnoreCase))
				visibility = visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
			// Any value other than Visible, Hidden included, converts back to false before
			// inversion is undone.
			return visibility == Visibility.Visible ? true : false;
        }

		/// <summary>
		/// XAML gets one shared instance, created lazily on first use.
		/// </summary>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (mInstance == null)
				mInstance = new BooleanVisibilityConverter();
			return mInstance;
		}
	}
}
