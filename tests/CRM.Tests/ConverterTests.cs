using System.Globalization;
using CRM.Helpers;
using CRM.Services;
using Xamarin.Forms;
using Xunit;

namespace CRM.Tests
{
    /// <summary>A currency field's text goes back to its decimal, typed with or without the symbol.</summary>
    public class ConverterTests
    {
        [Fact]
        public void AnAmountTypedIntoACurrencyFieldGoesBackAsADecimalAndTextWithoutOneChangesNothing()
        {
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var converter = new ConvertableConverter();
                var currency = new CurrencyAttribute();
                Assert.Equal(12.5m, converter.ConvertBack("$12.50", typeof(decimal), currency, CultureInfo.CurrentCulture));
                Assert.Equal(12.5m, converter.ConvertBack("12.50", typeof(decimal), currency, CultureInfo.CurrentCulture));
                Assert.Same(Binding.DoNothing, converter.ConvertBack("$", typeof(decimal), currency, CultureInfo.CurrentCulture));
                Assert.Same(Binding.DoNothing, converter.ConvertBack("$abc", typeof(decimal), currency, CultureInfo.CurrentCulture));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
