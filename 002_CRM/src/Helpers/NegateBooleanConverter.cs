using System;
using System.Globalization;
using Xamarin.Forms;

namespace CRM.Helpers
{
    /// <summary>
    /// Negate Boolean Converter.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        #region IValueConverter implementation

        /// <summary>
        /// Called when a <see cref="Binding"/> extension has <see cref="Binding.Mode"/>==<see cref="BindingMode.OneWay"/>
        /// and is updating the target value.
        /// </summary>
        /// <returns>The target value.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is treated as false, so the result is true.
            if (value == null)
            {
                return true;
            }
            // Any non-null value that is not a bool throws InvalidCastException.
            return !(bool)value;
        }

        /// <summary>
        /// Called when a <see cref="Binding"/> extension has <see cref="Binding.Mode"/>==<see cref="BindingMode.TwoWay"/>
        /// and is updating the source value.
        /// </summary>
        /// <returns>The back.</returns>
        /// <param name="value">The target property value.</param>
        /// <param name="targetType">The source property type.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Negation is its own inverse, so ConvertBack uses the same rule as Convert.
                return true;
            }
            return !(bool)value;
        }
        #endregion
    }
}
