using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GenericDataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace VesselViewMobile.Tests
{
    [Collection("App")]
    public class AppTests
    {
        static Task Release(int build, int minimumBuild, bool mandatory) =>
            CloudStandIn.Http.PostAsync(CloudStandIn.Url + "/_stub/release",
                new StringContent($"{{\"Build\":{build},\"MinimumBuild\":{minimumBuild},\"Mandatory\":{(mandatory ? "true" : "false")}}}", Encoding.UTF8, "application/json"));

        /// <summary>
        /// Starts the app as the Android platform does when the activity starts.
        /// </summary>
        static Task Start(Application app) =>
            Device.InvokeOnMainThreadAsync(app.SendStart);

        /// <summary>
        /// Read on the main thread, where the app writes it: the store's property cache is not
        /// safe to read from another thread during a write.
        /// </summary>
        static async Task<string> Property(string key, string expected)
        {
            var store = DependencyService.Get<IRepositoryHelper>();
            for (var i = 0; i < 100 && await Device.InvokeOnMainThreadAsync(() => store.GetProperty(key)) != expected; i++)
                await Task.Delay(100);
            return await Device.InvokeOnMainThreadAsync(() => store.GetProperty(key));
        }

        [Fact]
        public async Task TheAppKeepsAMandatoryUpdateUntilTheServerSaysItIsOptional()
        {
            CloudStandIn.Start();
            var alerts = new List<string>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                lock (alerts)
                    alerts.Add(alert.Title);
                alert.SetResult(false);
            });
            try
            {
                App app = null;
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    Application.Current = app = new App();
                    // Shown on the screen, as the platform does: alerts go out from here on.
                    app.MainPage.IsPlatformEnabled = true;
                });
                Assert.Equal("false", await Property("MandatoryUpdate", "false"));

                // This build (183) is below the new release's minimum.
                await Release(185, 184, false);
                await Start(app);
                Assert.Equal("true", await Property("MandatoryUpdate", "true"));

                await Release(186, 170, false);
                await Start(app);
                Assert.Equal("false", await Property("MandatoryUpdate", "false"));
                for (var i = 0; i < 50 && alerts.Count < 2; i++)
                    await Task.Delay(100);
                lock (alerts)
                    Assert.Equal(new[] { Globalization.Resx.AppResources.UpdateAvailable, Globalization.Resx.AppResources.UpdateAvailable }, alerts);
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                await Release(183, 170, false);
            }
        }
    }
}
