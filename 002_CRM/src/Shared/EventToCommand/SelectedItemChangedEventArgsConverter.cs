using System;
using System.Globalization;
using Xamarin.Forms;

namespace CRM.Shared.EventToCommand
{
    /// <summary>
    /// Gives the row a ListView's ItemSelected was raised for.
    /// </summary>
    public class SelectedItemChangedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as SelectedItemChangedEventArgs)?.SelectedItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
