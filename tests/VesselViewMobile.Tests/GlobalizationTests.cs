using System.Globalization;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;
using Xunit;

namespace VesselViewMobile.Tests
{
    [Collection("App")]
    public class GlobalizationTests
    {
        class EnglishPhone : ILocalize
        {
            public CultureInfo GetCurrentCultureInfo() => new CultureInfo("en-US");
            public void SetLocale(CultureInfo ci) { }
            public System.Tuple<string, string> GetLanguageAndCulture() => System.Tuple.Create("en", "US");
        }

        public GlobalizationTests()
        {
            DependencyService.Register<ILocalize, EnglishPhone>();
        }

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
            var value = new TranslateExtension { Text = "History", Prepend = "  ", Append = ": ", UpperValue = true }.ProvideValue(null);
            Assert.Equal("HISTORY: ", value);
            Assert.Equal("> History", new TranslateExtension { Text = "History", Prepend = "> ", Append = " " }.ProvideValue(null));
        }
    }
}
