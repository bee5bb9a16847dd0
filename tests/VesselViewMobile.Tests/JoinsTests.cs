using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.Dealer;
using GenericDataAccess.Performance;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RealmDAL;
using TK.CustomMap;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Map;
using VesselViewMobile.Core.Media;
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
using VesselViewMobile.Shared.Device;
using VesselViewMobile.Shared.Location;
using VesselViewMobile.Shared.Location.Models;
using Xamarin.Forms;
using Xunit;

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

        public Task DisposeAsync() => Cloud.LogOut();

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

        static async Task Until(Func<bool> shown)
        {
            for (var i = 0; i < 150 && !await Device.InvokeOnMainThreadAsync(shown); i++)
                await Task.Delay(100);
            Assert.True(await Device.InvokeOnMainThreadAsync(shown));
        }

        static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        static Task Tap(View view) =>
            Device.InvokeOnMainThreadAsync(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view));

        /// <summary>
        /// The phone, with the Google Play services the map needs.
        /// </summary>
        class PlayServicesPhone : IDeviceInfo
        {
            public IDeviceInfo Phone;
            public double ScreenWidth => Phone.ScreenWidth;
            public double ScreenHeight => Phone.ScreenHeight;
            public double AppWidth => Phone.AppWidth;
            public double AppHeight => Phone.AppHeight;
            public double Scale => Phone.Scale;
            public string Brand => Phone.Brand;
            public string Model => Phone.Model;
            public string Os => Phone.Os;
            public string OsVersion => Phone.OsVersion;
            public string Provider => Phone.Provider;
            public string Id => Phone.Id;
            public bool TestIfGooglePlayServicesIsInstalled() => true;
        }

        /// <summary>
        /// A part of the phone (the share sheet, the GPS) that keeps what each call gave it.
        /// </summary>
        public class PhonePart : DispatchProxy
        {
            public static readonly List<object[]> Shared = new List<object[]>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                lock (Shared)
                    Shared.Add(args);
                return null;
            }
        }

        /// <summary>
        /// The user opens the map tab, taps the map menu's toggles showing these images, looks, and
        /// taps them again, so this map no longer looks for those places when it moves.
        /// </summary>
        static async Task OnMap(Func<MapMainViewModel, Task> look, params string[] images)
        {
            var phone = DependencyService.Get<IDeviceInfo>();
            DependencyService.RegisterSingleton<IDeviceInfo>(new PlayServicesPhone { Phone = phone });
            MainNavigationPageViewModel main;
            try
            {
                main = await StartApp();
            }
            finally
            {
                DependencyService.RegisterSingleton(phone);
            }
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
            var phone = DependencyService.Get<IMediaService>();
            DependencyService.RegisterSingleton(DispatchProxy.Create<IMediaService, PhonePart>());
            try
            {
                var detail = await Device.InvokeOnMainThreadAsync(() => new PerfDetailView("4", new LeaderboardViewModel(run)));

                await Tap(detail.FindByName<ContentViewButton>("ShareButton_Portrait"));

                await Until(() => { lock (PhonePart.Shared) return PhonePart.Shared.Any(a => (string)a[0] == "20" && (string)a[3] == "calm"); });
            }
            finally
            {
                DependencyService.RegisterSingleton(phone);
            }
        }

        [Fact]
        public async Task TheSpeedPageShowsNewSpeedsWhenItAppearsAgain()
        {
            DependencyService.Get<ILocationService>();
            var page = new ContentPage { Content = new CurrentSpeedView() };
            var speed = new SpeedInfoViewModel(page);
            speed.ResetPeakCommand.Execute(null);

            // The boat speeds up while another page is shown.
            MessagingCenter.Send(DispatchProxy.Create<ILocation, PhonePart>(), "LocationUpdate", new LocationPosition { Latitude = Chicago.Latitude, Longitude = Chicago.Longitude, Speed = 20, TimeStamp = DateTimeOffset.UtcNow });
            await Device.InvokeOnMainThreadAsync(page.SendAppearing);

            Assert.NotEqual("0", speed.PeakSpeed);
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
