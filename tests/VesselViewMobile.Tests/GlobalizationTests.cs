/*
 * Checks the XAML translate extension against the resource strings. A known key gives its resource
 * text, an unknown key gives the key itself, and no key gives an empty string. The affixes are
 * added only when they are not blank, and UpperValue uppercases the result.
 */
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using Xunit;

namespace VesselViewMobile.Tests
{
    [Collection("App")]
    public class GlobalizationTests
    {
        [Fact]
        public void TranslateLooksUpTheKeyAndFallsBackToIt()
        {
            Assert.Equal("There is an update available", new TranslateExtension { Text = "ThereIsAnUpdateAvailable" }.ProvideValue(null));
            Assert.Equal(AppResources.ThereIsAnUpdateAvailable, new TranslateExtension { Text = "ThereIsAnUpdateAvailable" }.ProvideValue(null));
            Assert.Equal("NoSuchKey", new TranslateExtension { Text = "NoSuchKey" }.ProvideValue(null));
            Assert.Equal("", new TranslateExtension().ProvideValue(null));
        }

        [Fact]
        public void TranslateDropsBlankAffixesAndUppercases()
        {
            // The all-space Prepend is dropped while ": " is kept, and the uppercasing leaves the
            // affix as it is, giving "HISTORY: ".
            var value = new TranslateExtension { Text = "History", Prepend = "  ", Append = ": ", UpperValue = true }.ProvideValue(null);
            Assert.Equal("HISTORY: ", value);
            // An Append of a single space counts as blank too, so only the prefix is added.
            Assert.Equal("> History", new TranslateExtension { Text = "History", Prepend = "> ", Append = " " }.ProvideValue(null));
        }
    }
}
