using System;
using System.Globalization;
using Xamarin.Forms;

namespace CRM.Helpers
{
	/// <summary>
	/// Content to Enable Converter.
	/// </summary>
	public class ContentToEnableConverter : IValueConverter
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
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			//convert target type
			targetType = this.GetType(targetType);

			//null source
			if (value == null && targetType == typeof(bool))
			{
				// A bool target treats null as "no content" and returns true, enabling the
				// control. Null is handled only for a bool target.
				return true;
			}
			//convert source
			Type type = this.GetType(value.GetType());

			//string source
			if (type == typeof(string) && targetType == typeof(bool))
			{
				// A whitespace-only string counts as empty, so "  " gives true and "abc" gives
				// false.
				if (!string.IsNullOrEmpty(value.ToString().Trim()))
				{
					return false;
				}
				else
				{
					return true;
				}
			}

			//numeric source
			if (this.IsNumeric(type) && targetType == typeof(bool))
			{
				// The number is parsed from ToString with double.TryParse. Zero, or a value that
				// fails to parse, gives true, e.g. 0 gives true and 3.5 gives false.
				double doubleSource;
				//if source is not zero
				if (double.TryParse(value.ToString(), out doubleSource) && doubleSource != 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}

			// Any other source type, or a target other than bool, yields null.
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
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType == typeof(decimal) && value is string && ((string)value).StartsWith(NumberFormatInfo.CurrentInfo.CurrencySymbol, true, culture))
			{
				// NumberStyles.Currency accepts the symbol, group separators and decimals, e.g.
				// "$1,234.50" becomes 1234.50 in a culture that uses "$".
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
				// Unwraps Nullable<T> so that a bool? target follows the same rules as bool.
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
			// Only these six types count as numeric. Others, such as byte or uint, fall through to
			// null.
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
