/*
 * Holds culture names as string constants, each a lowercase language code, a hyphen and an
 * uppercase region code.
 */
namespace VesselViewMobile.Globalization
{
    public static class Languages
    {
        /// <summary>
        /// Being const, each value is copied into the calling code when it compiles, so changing
        /// one needs those callers rebuilt.
        /// </summary>
        public const string English = "en-US";
        public const string Turkish = "tr-TR";
        public const string Dutch = "nl-NL";
        public const string German = "de-DE";
        public const string French = "fr-FR";
        public const string Italian = "it-IT";
        public const string Czech = "cs-CZ";
        public const string Danish = "da-DK";
        public const string Greek = "el-GR";
        public const string Finnish = "fi-FI";
        public const string Indonesian = "id-ID";
        public const string Japanese = "ja-JP";
        public const string Korean = "ko-KR";
        /// <summary>
        /// Norwegian uses the Bokmål code nb, not no.
        /// </summary>
        public const string Norwegian = "nb-NO";
        public const string Polish = "pl-PL";
        /// <summary>
        /// Portuguese has two entries that differ only in region.
        /// </summary>
        public const string PortugueseBrazilian = "pt-BR";
        public const string PortuguesePortugal = "pt-PT";
        public const string Russian = "ru-RU";
        public const string ChineseSimplified = "zh-CN";
        public const string Spanish = "es-ES";
        public const string Swedish = "sv-SE";
        public const string Thai = "th-TH";
        public const string Vietnamese = "vi-VN";

    }

}
