using System.Text.RegularExpressions;
using VesselViewMobile.Globalization.Resx;

namespace VesselViewMobile.Core.Engine.Helpers
{
    public static class EngineHelper
    {
        /// <summary>
        /// Returns the upper-cased localized position name for engines 1 to 4, and an empty string
        /// for any other id.
        /// </summary>
        public static string GetEngineNameById(int engineId)
        {
            var name = string.Empty;

            switch (engineId)
            {
                case 1:
                    name = AppResources.Stbd.ToUpper();
                    break;
                case 2:
                    name = AppResources.Port.ToUpper();
                    break;
                case 3:
                    name = AppResources.StbdCenter.ToUpper();
                    break;
                case 4:
                    name = AppResources.PortCenter.ToUpper();
                    break;
            }

            return name;
        }
        
        /// <summary>Cleans the serial number value, or returns null if invalid.</summary>
        /// <param name="serialNumber">The value to clean.</param>
        /// <returns>It returns either the clean value, or null if invalid.</returns>
        /// <remarks>These are defaults found in the system which we do not want to accept:
        ///     00000000
        ///     BBBBBBBB
        ///     </remarks>
        public static string SanitizeSerialNumberData(string serialNumber)
        {
            // Accepts exactly eight characters: two letters or digits, then six digits, where the
            // second character may not be followed by 000000, so values such as 00000000 are
            // refused.
            var cleanPattern = "(\\A([0-9]|[A-Z])(([0-9]|[A-Z])(?!000000))(\\d{6}\\Z))";

            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                return null;
            }

            // Embedded null characters are removed before trimming, so padded device strings still
            // match.
            var cleanValue = serialNumber?.Replace("\0", "")?.Trim();

            // The 250 ms timeout makes a slow match throw instead of hanging; IgnoreCase lets
            // lower-case letters through unchanged.
            if (!Regex.IsMatch(cleanValue, cleanPattern, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
            {
                return null;
            }

            return cleanValue;
        }
    }
}
