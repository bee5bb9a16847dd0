using System;
using VesselViewMobile.Shared.Data;
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;
using Xunit;

namespace VesselViewMobile.Tests
{
    [Collection("App")]
    public class SharedDataTests
    {
        class PhoneClock : ISystemSetting
        {
            public bool CheckIs24TimeFormat() => true;
            public string GetDeviceTime_Format(string format) => format == "g" ? "yyyy-MM-dd HH:mm" : string.Empty;
            public void NavToBlueToothSettings() { }
            public void NavToLocationSettings() { }
        }

        public SharedDataTests()
        {
            DependencyService.Register<ISystemSetting, PhoneClock>();
        }

        [Fact]
        public void GroupingShowsADateKeyInThePhonesFormat()
        {
            var byDate = new Grouping<DateTime, string>(new DateTime(2026, 12, 13, 21, 5, 0), new[] { "a", "b" });
            Assert.Equal("2026-12-13 21:05", byDate.KeyViewDate);
            Assert.Equal(new[] { "a", "b" }, byDate);

            var byName = new Grouping<string, int>("Port", new[] { 1 });
            Assert.Null(byName.KeyViewDate);
        }
    }
}
