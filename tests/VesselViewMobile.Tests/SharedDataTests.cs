/*
 * Checks that a grouping formats a DateTime key with the current culture's date and time, yields
 * its items in order, and gives no date text when the key is not a date.
 */
using System;
using System.Globalization;
using VesselViewMobile.Shared.Data;
using Xunit;

namespace VesselViewMobile.Tests
{
    [Collection("App")]
    public class SharedDataTests
    {
        [Fact]
        public void GroupingShowsADateKeyInThePhonesFormat()
        {
            // A British phone: day first, 24-hour clock.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            // Under en-GB this key reads day/month/year and 24-hour time, with no seconds.
            var byDate = new Grouping<DateTime, string>(new DateTime(2026, 12, 13, 21, 5, 0), new[] { "a", "b" });
            Assert.Equal("13/12/2026 21:05", byDate.KeyViewDate);
            Assert.Equal(new[] { "a", "b" }, byDate);

            var byName = new Grouping<string, int>("Port", new[] { 1 });
            Assert.Null(byName.KeyViewDate);
        }
    }
}
