using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GenericDataAccess;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Droid.Intents;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.AIS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static VesselViewMobile.Tests.Touch;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// Shares the App collection with CloudTests, so xUnit runs these tests one at a time. None of
    /// them runs alongside another test that uses the same Application.Current, DependencyService
    /// and MessagingCenter.
    /// </summary>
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
            // The store is fetched once; every read of it below goes through the main thread.
            var store = DependencyService.Get<IRepositoryHelper>();
            // Polls up to 100 times, 100 ms apart (about 10 s), until the stored value equals
            // expected.
            for (var i = 0; i < 100 && await Device.InvokeOnMainThreadAsync(() => store.GetProperty(key)) != expected; i++)
                await Task.Delay(100);
            // The final read is returned whether or not it matched, so on a timeout the caller's
            // Assert.Equal shows the actual value.
            return await Device.InvokeOnMainThreadAsync(() => store.GetProperty(key));
        }

        [Fact]
        public async Task TheAppKeepsAMandatoryUpdateUntilTheServerSaysItIsOptional()
        {
            CloudStandIn.Start();
            var alerts = new List<string>();
            // Every alert is recorded by title and answered with false, as if dismissed, so the
            // app's DisplayAlert calls complete instead of waiting for a user.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                // The handler may run on another thread than the test; the list is read under the
                // same lock at the end.
                lock (alerts)
                    alerts.Add(alert.Title);
                alert.SetResult(false);
            });
            try
            {
                App app = null;
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // The app is built on the main thread and made current before anything reads
                    // Application.Current.
                    Application.Current = app = new App();
                    // Shown on the screen, as the platform does: alerts go out from here on.
                    app.MainPage.IsPlatformEnabled = true;
                });
                // A fresh app has no mandatory update pending.
                Assert.Equal("false", await Property("MandatoryUpdate", "false"));

                // This build (183) is below the new release's minimum.
                await Release(185, 184, false);
                // Each start makes the app check the release it was given just before.
                await Start(app);
                Assert.Equal("true", await Property("MandatoryUpdate", "true"));

                // A minimum (170) below this build clears the flag on the next start, although an
                // update is still offered.
                await Release(186, 170, false);
                await Start(app);
                Assert.Equal("false", await Property("MandatoryUpdate", "false"));
                // Waits up to 5 s for both start alerts; the mandatory offer and the optional one
                // are both titled UpdateAvailable.
                for (var i = 0; i < 50 && alerts.Count < 2; i++)
                    await Task.Delay(100);
                lock (alerts)
                    Assert.Equal(new[] { Globalization.Resx.AppResources.UpdateAvailable, Globalization.Resx.AppResources.UpdateAvailable }, alerts);
            }
            finally
            {
                // Unsubscribing first keeps this handler from answering alerts in later tests.
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                // Puts back the release the other tests expect, with no update available.
                await Release(183, 170, false);
            }
        }
    
        /// <summary>
        /// A new start of the app, its main page on the screen.
        /// </summary>
        static Task<App> Launch() => Main(() =>
        {
            var app = new App();
            Application.Current = app;
            // Unlike the first test, this also sends Appearing to the navigation page's current
            // page; the cast throws if MainPage is not a NavigationPage.
            app.MainPage.IsPlatformEnabled = true;
            ((NavigationPage)app.MainPage).CurrentPage.SendAppearing();
            return app;
        });

        [Fact]
        public async Task PrivacyConsentStartsTheServicesOrCancelledClosesTheApp()
        {
            CloudStandIn.Start();
            var location = DependencyService.Get<ILocationService>();
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // Clears the stored consent and stops location, so the prompt appears and the test
                // can see location start afresh.
                DependencyService.Get<IRepositoryHelper>().RemoveProperty("AcceptedLegal");
                await location.StopLocationService();
            });
            // Counts the intents started so far, so that Skip(started) looks only at intents
            // started after the Cancel tap.
            var started = Android.Content.Context.StartedRecord.Count;
            await Launch();
            await Tap(await Popup<ModalAlertPage>(), AppResources.Cancel);
            // Closing sends the app to the home screen.
            await Until(() => Android.Content.Context.StartedRecord.Skip(started).Any(s => s.Intent.HasCategory(Android.Content.Intent.CategoryHome)));
            // Cancelling starts none of the services.
            Assert.False(location.IsLocationStarted);

            // The prompt shows again on the next launch; agreeing stores the consent and starts
            // location.
            await Launch();
            await Tap(await Popup<ModalAlertPage>(), AppResources.Agree);
            Assert.Equal("true", await Property("AcceptedLegal", "true"));
            await Until(() => location.IsLocationStarted, "The location service");
        }

        [Fact]
        public async Task AnotherLanguageRebuildsTheMainPageInItsCulture()
        {
            CloudStandIn.Start();
            var settings = DependencyService.Get<IUserSettings>();
            var offered = new TaskCompletionSource<bool>();
            // Answers the update offer with false and signals that it was shown.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                alert.SetResult(false);
                offered.TrySetResult(true);
            });
            try
            {
                // The app listens for a language change once the update it offers is answered.
                await Release(186, 170, false);
                // Release 186/170 makes the offer optional, so answering it leaves the app
                // running.
                var app = await Launch();
                await Start(app);
                // Throws TimeoutException if no offer appears within 30 s.
                await offered.Task.WaitAsync(TimeSpan.FromSeconds(30));
                // Three empty passes through the main thread give the work that follows the
                // answered alert time to run before the language is set.
                for (var i = 0; i < 3; i++)
                    await Main(() => { });
                // The language change replaces the main page rather than editing it, so comparing
                // references detects it.
                var before = app.MainPage;
                await Main(() => settings.LanguageSelection = "de-DE");
                await Until(() => app.MainPage != before, "The new main page");
                // Its texts are looked up in the new culture.
                Assert.Equal("de-DE", AppResources.Culture.Name);
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                // Restores English for the tests that follow, before the release is reset.
                await Main(() => settings.LanguageSelection = "en-US");
                await Release(183, 170, false);
            }
        }

        [Fact]
        public async Task APushMessageOpensItsPageOnceTheUserAgrees()
        {
            // Starts from the app on screen with nothing over it, so the popup found next is the
            // message's own.
            await Shown();
            await ClearScreen();
            // The data asks for the AIS page ("actionType" page, "actionValue" ais) behind an
            // "Open" button; the last two arguments are the notification's title and body.
            new VVMFirebaseMessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage("cloud",
                new Dictionary<string, string> { ["actionType"] = "page", ["actionValue"] = "ais", ["okButtonText"] = "Open" }, "Invasive species", "Clean your boat"));
            var popup = await Popup<ModalAlertPage>();
            // The popup's texts are read on the main thread; the body must be among them.
            Assert.Contains("Clean your boat", await Main(() => Texts(popup).ToList()));
            await Tap(popup, "Open");
            // Tapping the message's own button, not a fixed OK, opens the page it named.
            await Until(() => Top is AISPage, "The AIS page");
        }
    }
}
