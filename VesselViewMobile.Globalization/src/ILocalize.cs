/*
 * Declares how callers read the current culture, change the locale, and get a language and culture
 * string pair.
 */
using System;
using System.Globalization;

namespace VesselViewMobile.Globalization
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);

        Tuple<String, String> GetLanguageAndCulture();
        

    }
}
