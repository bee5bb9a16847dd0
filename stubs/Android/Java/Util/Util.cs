// Stand-in for java.util (Mono.Android: UUID, Locale, Calendar, Date) over .NET's Guid, CultureInfo
// and DateTime.
using System;
using System.Globalization;

namespace Java.Util
{
    /// <summary>A 128-bit id; ToString gives the lowercase 8-4-4-4-12 form, as Java does.</summary>
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        /// <summary>Parses the 8-4-4-4-12 form; anything else throws ArgumentException (Java's IllegalArgumentException).</summary>
        public static UUID FromString(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            // Needs the full 8-4-4-4-12 form, where Java also takes shorter groups such as
            // "1-2-3-4-5".
            if (!Guid.TryParseExact(name, "D", out var value))
                throw new ArgumentException("Invalid UUID string: " + name);
            return new UUID(value);
        }

        public static UUID RandomUUID() => new UUID(Guid.NewGuid());

        public override string ToString() => _value.ToString("D");

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    /// <summary>A language and country; the default one is the machine's current culture.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country = "")
        {
            // Case is kept as given, where Java lowercases the language and uppercases the
            // country, so Equals can differ.
            Language = language ?? "";
            Country = country ?? "";
        }

        public static Locale Us => new Locale("en", "US");

        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                var parts = culture.Name.Split('-');
                if (parts.Length == 0 || parts[0].Length == 0)
                    return Us;
                return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
            }
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>"pt_BR", or "pt" without a country.</summary>
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;

        public override bool Equals(object obj) => obj is Locale other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();
    }

    /// <summary>
    /// Equals is not overridden, so two dates with the same Time are unequal, unlike Java's Date.
    /// </summary>
    public class Date : Java.Lang.Object
    {
        public Date()
        {
            Time = JavaTime(DateTime.UtcNow);
        }

        public Date(long time)
        {
            Time = time;
        }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; }

        internal DateTime ToLocal() => DateTimeOffset.FromUnixTimeMilliseconds(Time).LocalDateTime;

        internal static long JavaTime(DateTime utc) => new DateTimeOffset(utc).ToUnixTimeMilliseconds();
    }

    public class Calendar : Java.Lang.Object
    {
        Calendar()
        {
        }

        public static Calendar GetInstance(Locale locale) => new Calendar { Time = new Date() };

        public static Calendar Instance => new Calendar { Time = new Date() };

        public Date Time { get; set; }
    }
}
