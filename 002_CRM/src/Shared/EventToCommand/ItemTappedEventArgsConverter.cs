using System;
using System.Globalization;
using Xamarin.Forms;

namespace CRM.Shared.EventToCommand
{
    /// <summary>
    /// Gives the row a ListView's ItemTapped (or ItemSelected) was raised for.
    /// </summary>
    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ItemTappedEventArgs)?.Item ?? (value as SelectedItemChangedEventArgs)?.SelectedItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
