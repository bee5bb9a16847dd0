/*
 * Supplies the Android ILocalize implementation that the assembly attribute registers with the
 * Xamarin.Forms DependencyService. GetCurrentCultureInfo returns the culture chosen in
 * IUserSettings when one is set. Otherwise it reads the Android default locale, rewrites
 * Android-specific names, narrows the result to a fixed list of supported cultures, stores that
 * name as LanguageSelection and builds a CultureInfo, falling back to the bare language code and
 * then to "en". SetLocale applies a culture to the calling thread and as the default for new
 * threads, and GetLanguageAndCulture splits the resolved name into language and region.
 */
using System;
using System.Threading;
using Android.App;
using Android.Runtime;
using VesselViewMobile.Globalization;
using Xamarin.Forms;
using Java.Util;
using System.Globalization;
using VesselViewMobile.Core.Settings;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Localize))]

namespace VesselViewMobile.Droid
{
    [Preserve(AllMembers = true)]
    public class Localize : ILocalize
    {
        /// <summary>
        /// A public parameterless constructor lets DependencyService create the instance.
        /// </summary>
        public Localize() { }

        /// <summary>
        /// Sets both the formatting culture and the UI culture on the calling thread, and as the
        /// app domain defaults for other threads.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            CultureInfo.CurrentUICulture = ci;
            CultureInfo.CurrentCulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            // hack to allow selecting a culture from the app
            IUserSettings us = DependencyService.Get<IUserSettings>();

            // A culture picked explicitly in the app takes priority over the device locale; only
            // when it is null is the device locale resolved below.
            var netLanguage = us.CultureSelection;

            if (netLanguage != null)
			{
                return netLanguage;
            }            

            Locale androidLocale = Java.Util.Locale.Default;
            // Java prints locales as, for example, "pt_BR", so underscores are replaced to give
            // "pt-BR" before mapping.
            string netLanguage1 = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            // Only the language code decides the result, so a language code of "de" gives "de-DE"
            // whatever the region, and a language not in the list gives "en-US".
            netLanguage1 = ToSupportedLanguage(new VesselViewMobile.Globalization.PlatformCulture(netLanguage1));
            // This writes LanguageSelection, a different setting from the CultureSelection read
            // above, on every call that falls through to the device locale.
            us.LanguageSelection = netLanguage1;

            CultureInfo currentCulture = null;
            try
            {
                // A name the runtime's culture data does not know throws CultureNotFoundException;
                // the fallback then tries the language code alone, and after that "en".
                currentCulture = new System.Globalization.CultureInfo(netLanguage1);
            }
            catch (CultureNotFoundException ex1)
            {
                // ok, if failed try fallback...
                try
                {
                    string netLanguage2 = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage1));
                    System.Console.WriteLine(netLanguage1 + " failed, trying " + netLanguage2 + " (" + ex1.Message + ")");
                    currentCulture = new System.Globalization.CultureInfo(netLanguage2);
                }
                catch (CultureNotFoundException ex2)
                {
                    // last resort ...
                    System.Console.WriteLine(netLanguage1 + " couldn't be set, using 'en' (" + ex2.Message + ")");
                    currentCulture = new System.Globalization.CultureInfo("en");
                }
            }

            return currentCulture;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the whole hyphenated name, so "ms" alone or
        /// "ms-my" passes through unchanged, as does every name not listed.
        /// </summary>
        string AndroidToDotnetLanguage(string androidLanguage)
        {
            System.Console.WriteLine("Android Language:" + androidLanguage);
            var netLanguage = androidLanguage;

            //certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":  // "Indonesian (Indonesia)" has different code in  .NET
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
            }
            System.Console.WriteLine(".NET Language/Locale:" + netLanguage);
            return netLanguage;
        }

        /// <summary>
        /// Drops the region and keeps only the language code, so "fr-CA" becomes "fr". The one
        /// exception is "gsw", which becomes "de-CH".
        /// </summary>
        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            System.Console.WriteLine(".NET Fallback Language:" + platCulture.LanguageCode);
            var netLanguage = platCulture.LanguageCode; //use the first part of the identifier (two chars, usually);

            //fallback for those specific cases where wrong identificators are reported on Android (discovered from previous app releases)
            if (platCulture.LanguageCode == "gsw")
            {
                netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
            }

            System.Console.WriteLine(".NET Fallback Language/Locale:" + netLanguage + " (application-specific)");
            return netLanguage;
        }

        /// <summary>
        /// Maps each listed language to one full culture. Region is ignored except for Portuguese,
        /// where a LocaleCode of "BR" gives "pt-BR" and any other gives "pt-PT". Every unlisted
        /// language becomes "en-US", so the initial PlatformString value is always replaced.
        /// </summary>
        string ToSupportedLanguage(PlatformCulture platCulture)
        {
            var netLanguage = platCulture.PlatformString;

            switch (platCulture.LanguageCode)
            {
                case "cs": netLanguage = "cs-CZ"; break;
                case "da": netLanguage = "da-DK"; break;
                case "nl": netLanguage = "nl-NL"; break;
                case "en": netLanguage = "en-US"; break;
                case "fi": netLanguage = "fi-FI"; break;
                case "fr": netLanguage = "fr-FR"; break;
                case "de": netLanguage = "de-DE"; break;
                case "el": netLanguage = "el-GR"; break;
                case "id": netLanguage = "id-ID"; break;
                case "it": netLanguage = "it-IT"; break;
                case "ja": netLanguage = "ja-JP"; break;
                case "ko": netLanguage = "ko-KR"; break;
                case "nb": netLanguage = "nb-NO"; break;
                case "pl": netLanguage = "pl-PL"; break;
                case "pt": netLanguage = platCulture.LocaleCode.Equals("BR") ? "pt-BR" : "pt-PT"; break;
                case "ru": netLanguage = "ru-RU"; break;
                case "zh": netLanguage = "zh-CN"; break; //"zh-Hans" on windows
                case "es": netLanguage = "es-ES"; break;
                case "sv": netLanguage = "sv-SE"; break;
                case "th": netLanguage = "th-TH"; break;
                case "tr": netLanguage = "tr-TR"; break;
                case "vi": netLanguage = "vi-VN"; break;
                default:
                    netLanguage = "en-US";
                    break;
            }
            return netLanguage;
        }

        /// <summary>
        /// Splits the resolved culture name at hyphens and keeps the first two parts, so "pt-BR"
        /// gives ("pt", "BR"). A name without a hyphen, such as the last-resort "en", gives ("en",
        /// "us"). A three-part name like "zh-Hans-CN" yields ("zh", "Hans").
        /// </summary>
        public Tuple<String, String> GetLanguageAndCulture()
        {
            CultureInfo ci = this.GetCurrentCultureInfo();

            String lang = "";
            String culture = "";

            if (ci.Name.IndexOf("-", System.StringComparison.Ordinal) > 0)
            {
                string[] nameparts = ci.Name.Split('-');
                lang = nameparts[0];
                culture = nameparts[1];
            }
            else
            {
                lang = ci.Name;
                culture = "us";
            }

            return new Tuple<String, String>(lang, culture);
        }
    }
}
