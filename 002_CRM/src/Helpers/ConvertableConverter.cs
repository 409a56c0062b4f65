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
            // A string, with or without the current culture's currency symbol, is parsed as a
            // decimal; one that holds no amount leaves the source as it is. Anything else goes
            // back through Convert.
            if (targetType == typeof(decimal) && value is string)
            {
                return decimal.TryParse((string)value, NumberStyles.Currency, NumberFormatInfo.CurrentInfo, out var amount) ? amount : Binding.DoNothing;
            }
            return Convert(value, targetType, parameter, culture);
        }
    }
}
