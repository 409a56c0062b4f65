// Stand-in for Mono.Android's Java.Util.Locale: the phone's locale, taken from this machine's culture.
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly CultureInfo culture;
        Locale(CultureInfo culture) { this.culture = culture; }

        // A machine without a culture gets Android's own default, en_US.
        public static Locale Default => new Locale(string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? new CultureInfo("en-US") : CultureInfo.CurrentCulture);

        public string DisplayLanguage => culture.TwoLetterISOLanguageName == "iv" ? "English" : new CultureInfo(culture.TwoLetterISOLanguageName).EnglishName;

        /// <summary>As Java writes it: language_COUNTRY, e.g. en_US.</summary>
        public override string ToString() => culture.Name.Replace('-', '_');
    }
}
