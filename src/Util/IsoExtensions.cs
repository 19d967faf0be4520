using System;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Util
{
    /// <summary>
    /// Converts the ISO language and country enums to and from the strings the backend uses.
    /// </summary>
    public static class IsoExtensions
    {
        public static string ToIetfTagLanguageString(this Language language)
        {
            return language.ToString();
        }

        public static string ToIetfTagLanguageString(this Language? language)
        {
            return language?.ToIetfTagLanguageString();
        }

        /// <summary>
        /// Reads an IETF tag such as "en" or "en-US" by its primary language subtag; null when unknown.
        /// </summary>
        public static Language? GetLanguage(this string tag)
        {
            var primary = tag?.Split('-', '_')[0];
            return Enum.TryParse(primary, true, out Language language) && Enum.IsDefined(typeof(Language), language) ? language : (Language?)null;
        }

        /// <summary>
        /// Reads an ISO 3166-1 alpha-2 code; null when unknown.
        /// </summary>
        public static Country? GetCountry(this string code)
        {
            return Enum.TryParse(code, true, out Country country) && Enum.IsDefined(typeof(Country), country) ? country : (Country?)null;
        }
    }
}
