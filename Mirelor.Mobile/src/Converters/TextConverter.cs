/*
 * Binding converter that appends the translated no-internet label to a non-null value while
 * CheckConnectivity reports no connection; otherwise the value passes through unchanged, and
 * converting back is unsupported.
 */
using System;
using System.Globalization;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Translations;
using Xamarin.Forms;

namespace Mirelor.Mobile.Converters
{
    public class TextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, value "Issues" while offline becomes "Issues", a space, then the label.
            return (!CheckConnectivity.IsConnected() && value != null) ? value + " " + Translations.Translations.NoInternetLbl : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
