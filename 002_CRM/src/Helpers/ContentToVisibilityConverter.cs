using System;
using System.Globalization;
using Xamarin.Forms;

namespace CRM.Helpers
{
    /// <summary>
    /// Content to Visibility Converter.
    /// </summary>
    public class ContentToVisibilityConverter : IValueConverter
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
			//convert target type
			targetType = this.GetType(targetType);

			//null source
			if (value == null && targetType == typeof(bool))
			{
				// Opposite of ContentToEnableConverter: a null source hides the element.
				return false;
			}

			//convert source
			Type type = this.GetType(value.GetType());

			//string source
			if (type == typeof(string) && targetType == typeof(bool))
			{
				// Visible only when the text has a non-whitespace character, e.g. "" and "  " give
				// false and "x" gives true.
				if (!string.IsNullOrEmpty(string.Format("{0}",value).Trim()))
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			//numeric source
			if (this.IsNumeric(type) && targetType == typeof(bool))
			{
				double doubleSource;
				//if source is not zero
				if (double.TryParse(value.ToString(), out doubleSource) && doubleSource != 0)
				{
					// A non-zero number is visible, e.g. 2 gives true. Zero, or a value whose text
					// fails to parse, gives false.
					return true;
				}
				else
				{
					return false;
				}
			}

			// Any other non-null source, such as a DateTime or a model object, shows the element.
			if (type != null && targetType == typeof(bool))
			{
				return true;
			}

			// Reached only when the target type is not bool.
			return null;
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
			// Parses a currency-prefixed string into a decimal. Anything else uses the one-way
			// rules above.
			if (targetType == typeof(decimal) && value is string && ((string)value).StartsWith(NumberFormatInfo.CurrentInfo.CurrencySymbol, true, culture))
			{
                return decimal.Parse((string)value, NumberStyles.Currency);
			}
			return Convert(value, targetType, parameter, culture);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Determines whether this instance is nullable the specified type.
		/// </summary>
		/// <returns><c>true</c> if this instance is nullable the specified type; otherwise, <c>false</c>.</returns>
		/// <param name="type">Type.</param>
		private bool IsNullable(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
		}

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <returns>The type.</returns>
		/// <param name="type">Type.</param>
		private Type GetType(Type type)
		{
			//if not nullable type return type
			if (!this.IsNullable(type))
			{
				// Non-nullable types pass through unchanged. A Nullable<T> gives T, so a bool?
				// target is handled as bool.
				return type;
			}

			//returns type of nullable type
			return Nullable.GetUnderlyingType(type);
		}

		/// <summary>
		/// Determines whether this instance is numeric the specified type.
		/// </summary>
		/// <returns><c>true</c> if this instance is numeric the specified type; otherwise, <c>false</c>.</returns>
		/// <param name="type">Type.</param>
		private bool IsNumeric(Type type)
		{
			// Same numeric set as ContentToEnableConverter. Other numeric types are treated as
			// plain objects here and show as visible.
			return type == typeof(short) ||
										type == typeof(int) ||
										type == typeof(long) ||
										type == typeof(double) ||
										type == typeof(float) ||
									   type == typeof(decimal);
		}

		#endregion
	}
}
