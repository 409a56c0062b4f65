using System;
using System.Globalization;
using Xamarin.Forms;

namespace CRM.Helpers
{
    /// <summary>
    /// Formats the value as currency when parameter is a CurrencyAttribute. Otherwise it converts
    /// the value to the target type.
    /// </summary>
    public class ConvertableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(parameter != null && parameter is CRM.Services.CurrencyAttribute)
            {
                //Get the currency specific formats
                return string.Format(culture.NumberFormat, "{0:C}", value);
            }
            else
            {
                // ChangeType needs the value to implement IConvertible, and it cannot turn null
                // into a value type.
                return System.Convert.ChangeType(value, targetType);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string that starts with the current culture's currency symbol, matched
            // case-insensitively, is parsed as a decimal. Anything else goes back through Convert.
            if (targetType == typeof(decimal) && value is string && ((string)value).StartsWith(NumberFormatInfo.CurrentInfo.CurrencySymbol, true, culture))
            {
                return decimal.Parse((string)value, NumberStyles.Currency);
            }
            return Convert(value, targetType, parameter, culture);
        }
    }
}
