using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using GenericDataAccess;
using GenericDataAccess.Dealer;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RealmDAL;
using TK.CustomMap;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Map;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Core.Weather;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Features.About;
using VesselViewMobile.UI.Features.Map;
using VesselViewMobile.UI.Features.Menu;
using VesselViewMobile.UI.Features.Performance;
using VesselViewMobile.UI.Features.PreferredDealer;
using VesselViewMobile.UI.Features.Speed;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.Shared.Location;
using Xamarin.Forms;
using Xunit;
using static VesselViewMobile.Tests.Touch;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// Jobs that hang on how the app joins its parts: what starts with the app, what the map's
    /// toggles and the menu reach, and what a removal sends to the cloud. Each runs through the app
    /// as started on the phone, a new user signed in where the cloud is needed.
    /// </summary>
    [Collection("App")]
    public class JoinsTests : IAsyncLifetime
    {
        static readonly Position Chicago = new Position(41.8781, -87.6298);

        public JoinsTests()
        {
            CloudStandIn.Start();
        }

        static ICloudService Cloud => DependencyService.Get<ICloudService>();
        static IRepositoryHelper Store => DependencyService.Get<IRepositoryHelper>();

        public Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("VVM_SIGNIN_USER", "user-" + Guid.NewGuid().ToString("N"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Signs out, and what the test left on the screen closes, as when the user closes it.
        /// </summary>
        public async Task DisposeAsync()
        {
            await Cloud.LogOut();
            await ClearScreen();
        }

        /// <summary>
        /// Starts the app for a user who accepted the legal terms before, and gives its main page's
        /// view model.
        /// </summary>
        static Task<MainNavigationPageViewModel> StartApp() => Device.InvokeOnMainThreadAsync(() =>
        {
            Store.SetProperty("AcceptedLegal", "true");
            var app = new App();
            Application.Current = app;
            return (MainNavigationPageViewModel)((NavigationPage)app.MainPage).RootPage.BindingContext;
        });

        // A touch on a view fires each of its tap recognizers.
        static Task Tap(View view) =>
            Device.InvokeOnMainThreadAsync(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(tap => tap.SendTapped(view)));

        /// <summary>
        /// The user opens the map tab, taps the map menu's toggles showing these images, looks, and
        /// taps them again, so this map no longer looks for those places when it moves.
        /// </summary>
        static async Task OnMap(Func<MapMainViewModel, Task> look, params string[] images)
        {
            var main = await StartApp();
            main.SetCurrentPage((int)MainViews.Map);
            var map = main.Pages.OfType<MapMainViewModel>().Single();
            // Where the map control shows the boat.
            map.MapRegion = MapSpan.FromCenterAndRadius(Chicago, Distance.FromMiles(2));
            var toggles = images.Select(image => All(map.View).OfType<ToggleButton>().Single(t => ((FileImageSource)t.UnCheckedImage).File == image)).ToList();
            foreach (var toggle in toggles)
                await Tap(toggle);
            try
            {
                await look(map);
            }
            finally
            {
                foreach (var toggle in toggles)
                    await Tap(toggle);
            }
        }

        [Fact]
        public async Task TheMapShowsTheWeatherFromTheStart()
        {
            // The weather at the boat's position is known before this start.
            await DependencyService.Get<IWeatherService>().SetLocation(new GeoLocationPosition { Latitude = Chicago.Latitude, Longitude = Chicago.Longitude });

            var map = (await StartApp()).Pages.OfType<MapMainViewModel>().Single();

            await Until(() => map.Weather?.WindDirCompass == "SW" && map.Weather.WindSpeed != null);
        }

        [Fact]
        public async Task TheBarBaitAndDealerTogglesPinThosePlaces()
        {
            await OnMap(map => Until(() => map.Pins.Any(p => p.Title == "The Anchor Tap") && map.Pins.Any(p => p.Title == "Harbor Bait & Tackle") && map.Pins.OfType<DealerPin>().Any()),
                "bar.png", "fishing.png", "locator_closed_White.png");
        }

        [Fact]
        public async Task ADealerRemovedFromTheMapIsAddedAgainAndTheRemovalSyncs()
        {
            await Cloud.LoginAsync();
            DealerPin pin = null;
            await OnMap(async map =>
            {
                await Until(() => map.Pins.OfType<DealerPin>().Any(p => p.DealerId == "D1001"));
                pin = map.Pins.OfType<DealerPin>().Single(p => p.DealerId == "D1001");
            }, "locator_closed_White.png");
            IPreferredDealer Stored() => Store.GetAllFromRepository<IPreferredDealer>(Cloud.UserId, true).Single(d => d.Id == "D1001");

            // Made preferred, removed, then shown again in the detail panel and made preferred again.
            pin.PreferredDealerCommand.Execute(null);
            pin.PreferredDealerCommand.Execute(null);
            pin.HeyLookAtMe();
            pin.PreferredDealerCommand.Execute(null);
            Assert.True(pin.IsPreferredDealer);
            Assert.False(Stored().IsDeleted);

            await DependencyService.Get<ISyncService>().SyncPreferredDealers();
            pin.PreferredDealerCommand.Execute(null);
            await DependencyService.Get<ISyncService>().SyncPreferredDealers();

            Assert.True(Stored().IsDeleted);
            var onServer = await Cloud.SyncPreferredDealers(new List<IPreferredDealer>());
            Assert.True(onServer.Single(d => d.DealerId == "D1001").IsDeleted);

            // Pinned anew once the map has moved away and back, the removed dealer is not preferred.
            await OnMap(async map =>
            {
                await Main(() => map.MapRegion = MapSpan.FromCenterAndRadius(new Position(25.0865, -80.4473), Distance.FromMiles(2)));
                await Until(() => map.Pins.OfType<DealerPin>().Any() && !map.Pins.OfType<DealerPin>().Any(p => p.DealerId == "D1001"));
                await Main(() => map.MapRegion = MapSpan.FromCenterAndRadius(Chicago, Distance.FromMiles(2)));
                await Until(() => map.Pins.OfType<DealerPin>().Any(p => p.DealerId == "D1001"));
                Assert.False(map.Pins.OfType<DealerPin>().Single(p => p.DealerId == "D1001").IsPreferredDealer);
            }, "locator_closed_White.png");
        }

        [Fact]
        public async Task TheMenuListsItsEntriesFollowsTheSignInAndOpensThem()
        {
            await StartApp();
            var menu = new MainMenuViewModel();
            var view = new MainMenuView(menu) { BindingContext = menu };
            List<View> Rows() => All(view).OfType<StackLayout>().Where(s => s.BindingContext is UI.Features.Menu.MenuItem).Cast<View>().ToList();
            string Title(View row) => ((Label)((StackLayout)row).Children[0]).Text;

            Assert.Equal(menu.MenuItems.Select(i => i.Title), Rows().Select(Title));
            Assert.Contains("Log in button", Rows().Select(Title));
            foreach (var entry in new[] { "About", "Holeshot", "Leaderboard", "Performance graph", "My performance report", "Reset all data" })
                Assert.Contains(entry, Rows().Select(Title));

            await Cloud.LoginAsync();
            await Until(() => Rows().Select(Title).Contains("Log out"));

            await Tap(Rows().Single(r => Title(r) == "About"));
            await Until(() => Application.Current.MainPage.Navigation.NavigationStack.Last() is AboutPage);
        }

        [Fact]
        public async Task ALeaderboardRunIsShared()
        {
            var run = ((RealmObjectFactory)DependencyService.Get<IDataObjectFactory>()).CreatePerformanceRun(null, DateTimeOffset.UtcNow, 20, 2900, "calm", DateTime.UtcNow.Ticks, "");
            run.Save();
            await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
            var before = Context.StartedRecord.Count;
            var detail = await Device.InvokeOnMainThreadAsync(() => new PerfDetailView("4", new LeaderboardViewModel(run)));

            await Tap(detail.FindByName<ContentViewButton>("ShareButton_Portrait"));

            // The phone's share sheet offers the run's card, the picture the phone drew for it.
            Intent Shared() => Context.StartedRecord.Skip(before).Select(s => s.Intent.Extras?.Get(Intent.ExtraIntent)).OfType<Intent>().FirstOrDefault(i => i.Action == Intent.ActionSend);
            await Until(() => Shared() != null);
            Assert.Equal("image/*", Shared().Type);
            var card = Shared().Extras.Get(Intent.ExtraStream).ToString();
            Assert.True(File.Exists("/" + Uri.UnescapeDataString(card.Substring(card.IndexOf("/root/") + 6))));
        }

        [Fact]
        public async Task TheSpeedPageShowsTheMovingBoatsPeakAndAverageWhenItAppearsAgain()
        {
            DependencyService.Get<ILocationService>();
            DependencyService.Get<IUserSettings>().SpeedUnitsSelection = SpeedUnits.Mph;
            var page = new ContentPage { Content = new CurrentSpeedView() };
            var speed = new SpeedInfoViewModel(page);
            speed.ResetPeakCommand.Execute(null);

            // The boat speeds up from rest while another page is shown: the phone's GPS gives the
            // fixes (m/s) to the app's location listener.
            var gps = (ILocationListener)DependencyService.Get<ILocation>();
            foreach (var mps in new[] { 0f, 5, 10, 15 })
                await Device.InvokeOnMainThreadAsync(() => gps.OnLocationChanged(new Android.Locations.Location { Latitude = Chicago.Latitude, Longitude = Chicago.Longitude, Speed = mps, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }));
            await Device.InvokeOnMainThreadAsync(page.SendAppearing);

            Assert.Equal(("33.5", "22.4"), (speed.PeakSpeed, speed.AverageSpeed));

            // Reset, then a moment kept from its page, shown again after another page: it keeps
            // the peak the page shows, none.
            await Shown();
            IMoment saved = null;
            MessagingCenter.Subscribe<SpeedInfoViewModel, IMoment>(this, "new moment", (sender, moment) => saved = moment);
            try
            {
                await Main(() => speed.ResetPeakCommand.Execute(null));
                await Main(() => speed.MomentCommand.Execute(null));
                await Until(() => Top is SpeedMomentPage);
                var form = await Main(() => Top);
                await Main(() => { form.SendAppearing(); form.SendDisappearing(); form.SendAppearing(); });
                var save = await Main(() => All(form).OfType<ContentViewButton>().Single(b => b == form.FindByName<ContentViewButton>("SaveButton")));
                await Tap(save);
                await Until(() => saved != null);
                Assert.Equal("0", ((ISpeedMoment)saved).PeakSpeed);
            }
            finally
            {
                MessagingCenter.Unsubscribe<SpeedInfoViewModel, IMoment>(this, "new moment");
                await Main(() => saved?.Remove());
            }
        }

        [Fact]
        public async Task ADealerSearchSaysWhatItShowsResultsFor()
        {
            var search = new DealerListViewModel { SearchQuery = "Milwaukee" };

            search.SearchDealersCommand.Execute(null);

            await Until(() => search.SearchResultsText == "Results for Milwaukee");
        }
    }
}
