/*
 * Shows a TimeSpan as minutes and seconds and anything else as an empty string; converting back
 * yields null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CRM.Helpers
{
    public class TimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hours are dropped: 1:05:30 shows as 05:30.
            return 
                value is TimeSpan ? ((TimeSpan)value).ToString(@"mm\:ss") : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }
}
