/*
 * Binding converter that negates a bool for display; null passes through as null, and converting
 * back always yields null.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Mirelor.Mobile.Converters
{
    public class InvertVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast has no type check, so a non-bool value throws InvalidCastException.
            return value != null ? (object)!(bool)value : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
