// Stand-in for java.text.DateFormat (Mono.Android): date-time formatting in a locale's style.
using System.Globalization;
using Java.Util;

namespace Java.Text
{
    public class DateFormat : Java.Lang.Object
    {
        public const int Full = 0;
        public const int Long = 1;
        public const int Medium = 2;
        public const int Short = 3;

        readonly string _pattern;
        readonly CultureInfo _culture;

        DateFormat(string pattern, CultureInfo culture)
        {
            _pattern = pattern;
            _culture = culture;
        }

        public static DateFormat GetDateTimeInstance(int dateStyle, int timeStyle, Locale locale)
        {
            CultureInfo culture;
            try { culture = CultureInfo.GetCultureInfo(locale.ToString().Replace('_', '-')); }
            catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }
            var format = culture.DateTimeFormat;
            // Medium dates use one English-order pattern for every locale, where Java takes the
            // locale's own.
            string date = dateStyle <= Long ? format.LongDatePattern : dateStyle == Medium ? "MMM d, yyyy" : format.ShortDatePattern;
            string time = timeStyle <= Medium ? format.LongTimePattern : format.ShortTimePattern;
            return new DateFormat(date + " " + time, culture);
        }

        public string Format(Date date) => date.ToLocal().ToString(_pattern, _culture);
    }
}
