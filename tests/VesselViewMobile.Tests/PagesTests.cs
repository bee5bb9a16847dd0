using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.Moments;
using GenericDataAccess.Profile;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Features.AIS;
using VesselViewMobile.UI.Features.Checklists;
using VesselViewMobile.UI.Features.Engine;
using VesselViewMobile.UI.Features.Faults;
using VesselViewMobile.UI.Features.Fuel;
using VesselViewMobile.UI.Features.Module;
using VesselViewMobile.UI.Features.Performance;
using VesselViewMobile.UI.Features.History.EventDetails;
using VesselViewMobile.UI.Features.Profile;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using Xunit;
using static VesselViewMobile.Tests.Touch;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The app's pages and their view models, shown as the platform shows them: laid out on the
    /// phone's screen, touched through their own buttons, driven on the main thread.
    /// </summary>
    [Collection("App")]
    public class PagesTests : IDisposable
    {
        /// <summary>
        /// The pages a test left open close, as when the user goes back: each disappears, so its
        /// view model lets go of the app's messages.
        /// </summary>
        public void Dispose()
        {
            Device.InvokeOnMainThreadAsync(async () =>
            {
                if (!(Application.Current is App app))
                    return;
                while (app.MainPage.Navigation.NavigationStack.Count > 1)
                {
                    var page = Top;
                    await app.MainPage.Navigation.PopAsync();
                    page.SendDisappearing();
                }
            }).Wait();
        }

        static IProfileService Profiles => DependencyService.Get<IProfileService>();
        static IDataObjectFactory Factory => DependencyService.Get<IDataObjectFactory>();

        /// <summary>
        /// A new boat made current, as after its first connection.
        /// </summary>
        static IBoatProfile NewCurrentBoat(string name, int engines = 2, string module = null)
        {
            module ??= string.Join(":", Guid.NewGuid().ToByteArray().Take(6).Select(b => b.ToString("X2")));
            var boat = Factory.CreateBoatProfile(module, engines, name, "", DateTime.UtcNow.Ticks);
            Profiles.AddNewProfile(boat);
            return boat;
        }

        /// <summary>
        /// Pushes a page on the app's navigation page, as the app does, and shows it.
        /// </summary>
        static Task<T> Open<T>(Func<T> create) where T : Page => Device.InvokeOnMainThreadAsync(async () =>
        {
            var page = create();
            await TheApp().MainPage.Navigation.PushAsync(page);
            page.SendAppearing();
            return page;
        });

        static Page Top => TheApp().MainPage.Navigation.NavigationStack.Last();

        static Button ButtonOf(Element root, string text) => All(root).OfType<Button>().Single(b => b.Text == text && Shown(b));

        static Task Tap(Element root, string text) => Main(() => ButtonOf(root, text).SendClicked());

        /// <summary>
        /// Answers the popup on top with its button TEXT, once it is up.
        /// </summary>
        static async Task Answer(string text)
        {
            await Until(() => PopupNavigation.Instance.PopupStack.Any(p => All(p).OfType<Button>().Any(b => b.Text == text)));
            await Tap(PopupNavigation.Instance.PopupStack.Last(), text);
        }

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
                yield return parent;
        }

        /// <summary>
        /// The app as MainActivity loads it, for its styles and its navigation page; made once.
        /// Runs on the main thread.
        /// </summary>
        static App TheApp()
        {
            if (!(Application.Current is App app))
            {
                Application.Current = app = new App();
                app.MainPage.IsPlatformEnabled = true;
            }
            return app;
        }

        static bool Shown(VisualElement view) => view.IsVisible && Ancestors(view).OfType<VisualElement>().All(v => v.IsVisible);

        /// <summary>
        /// What the renderers do for a page on the screen: every element is enabled on the
        /// platform and the page is laid out in the space it is given.
        /// </summary>
        static void Place(Page page, Size size)
        {
            foreach (var element in All(page).OfType<VisualElement>())
                element.IsPlatformEnabled = true;
            page.Layout(new Rectangle(Point.Zero, size));
        }

        [Fact]
        public async Task FaultDetailIgnoresBlocksAndUnblocksTheFault()
        {
            NewCurrentBoat("Fault Detail");
            var faults = DependencyService.Get<IFaultService>();
            // The module's legacy fault 1337 on engine 2.
            var fault = new Fault(FaultFactory.GetFault(new byte[] { 0x22, 0x01, 0x39, 0x05 }));
            // Kept with the boat as the fault service keeps what the module reports.
            Profiles.AddFault(fault);
            FaultDetailPage Detail() => new FaultDetailPage(new DisplayFault(fault));

            var page = await Open(Detail);
            Assert.Contains(All(page).OfType<Label>(), l => l.Text == AppResources.FaultLogInToAccessDetailedInfo || l.Text == AppResources.FaultCheckWithTechnicianForMoreInfo);
            await Tap(page, "Ignore");
            await Answer(AppResources.OK);
            await Until(() => Top != page);
            Assert.True(faults.CheckFaultIgnored("1337-Legacy", 2));

            page = await Open(Detail);
            await Main(() => Assert.Equal(new[] { "Un-ignore", "Block" }, All(page).OfType<Button>().Where(Shown).Select(b => b.Text)));
            await Tap(page, "Block");
            await Answer(AppResources.OK);
            await Until(() => Top != page);
            Assert.True(faults.CheckFaultBlocked("1337-Legacy", 2));
            Assert.False(faults.CheckFaultIgnored("1337-Legacy", 2));

            page = await Open(Detail);
            await Tap(page, "Unblock");
            await Until(() => Top != page);
            Assert.False(faults.CheckFaultBlocked("1337-Legacy", 2));
        }

        [Fact]
        public async Task AisPageOpensTodaysAisChecklist()
        {
            var page = await Open(() => new AISPage());
            Assert.Contains(All(page).OfType<Label>(), l => l.Text == AppResources.AISAquaticInvasiveSpecies.ToUpper());
            await Tap(page, AppResources.Checklist);
            await Until(() => Top is CheckListDetailPage);
            var checklist = await Main(() => (CheckListDetailViewModel)Top.BindingContext);
            Assert.Equal(("Aquatic Invasive Species Prevention", DateTime.Today), (checklist.CheckList.Name, checklist.ListDate));
        }

        [Fact]
        public async Task ClearUnticksTheDaysChecklist()
        {
            // The AIS page makes its checklist the first time it opens.
            await Main(() => new AISViewModel());
            var master = DependencyService.Get<IRepositoryHelper>().GetChecklistByName("Aquatic Invasive Species Prevention");
            var day = DateTime.Today.AddDays(-3);
            var page = await Open(() => new CheckListDetailPage(new CheckListDetailViewModel(master, day)));
            var vm = (CheckListDetailViewModel)page.BindingContext;
            // A touch on a row ticks it.
            await Main(() => vm.CheckTapCommand.Execute(vm.CheckListItems[0]));
            // Another page over it and back: the list is shown again.
            await Main(() => { page.SendDisappearing(); page.SendAppearing(); });

            await Tap(page, "Clear");

            await Main(() => Assert.DoesNotContain(new CheckListDetailViewModel(master, day).CheckListItems, i => i.Checked));
        }

        [Fact]
        public async Task TheBoatListIsShownAgainAfterAnotherPage()
        {
            var page = await Open(() => new ConnectedModulesListPage());

            await Main(() => { page.SendDisappearing(); page.SendAppearing(); });

            await Main(() => Assert.Single(All(page).OfType<ListView>()));
        }

        [Fact]
        public async Task DashboardUnitsFollowTheSettings()
        {
            var settings = DependencyService.Get<IUserSettings>();
            var (speed, volume) = (settings.SpeedUnitsSelection, settings.VolumeUnitsSelection);
            var vm = await Main(() => new EngineMainBaseViewModel());
            try
            {
                await Main(() =>
                {
                    settings.SpeedUnitsSelection = SpeedUnits.KPH;
                    settings.VolumeUnitsSelection = VolumeUnits.L;
                });
                Assert.Equal(("KPH", "L"), (vm.SpeedUnitsText, vm.FuelUnitText));
            }
            finally
            {
                await Main(() =>
                {
                    vm.CleanUp();
                    settings.SpeedUnitsSelection = speed;
                    settings.VolumeUnitsSelection = volume;
                });
            }
        }

        [Fact]
        public async Task TwinDashboardKeepsMaintenanceReachableBesideActiveFaults()
        {
            await Main(() =>
            {
                TheApp();
                var vm = new EngineMainBaseViewModel();
                var page = new ContentPage { Content = new EngineMainTwinView { BindingContext = vm } };
                vm.Engine2.HasActiveFault = true;
                vm.Engine1.RequiresMaintenance = true;
                // The main page's header and menu bar leave the dashboard about 500 of the 640.
                Place(page, new Size(360, 500));
                try
                {
                    var button = All(page).OfType<Button>().Single(b => b.Text == AppResources.Maintenance && Shown(b));
                    var fuelAndSpeed = All(page).OfType<EngineMainFuelSpeedView>().Single(Shown);
                    // Scrolled as far down as it goes, where the engines scroll.
                    foreach (var scroll in Ancestors(button).OfType<ScrollView>())
                        scroll.SetScrolledPosition(0, scroll.ContentSize.Height - scroll.Height);
                    var bottom = button.Height + new[] { (Element)button }.Concat(Ancestors(button)).OfType<VisualElement>()
                        .Sum(v => v.Y - (v.Parent is ScrollView s ? s.ScrollY : 0));
                    Assert.True(bottom <= fuelAndSpeed.Y, $"Maintenance ends at {bottom}, under the fuel and speed from {fuelAndSpeed.Y}");
                }
                finally
                {
                    vm.CleanUp();
                }
            });
        }

        [Fact]
        public async Task MaintenanceLogEditedWithNoBoatCurrentIsSavedForItsBoat()
        {
            var boat = NewCurrentBoat("Log Keeper");
            boat.SetCloudId("cloud-log-keeper");
            var userId = DependencyService.Get<ICloudService>().UserId;
            var log = Factory.CreateMaintenanceLogEntry(DateTime.Today, "oil", 0, 1, boat.Id, userId, DateTime.UtcNow.Ticks);
            log.Save();
            // Not connected, and nothing chosen offline.
            Profiles.SetOfflineProfile(null);
            var vm = new MaintenanceEditViewModel { LogEntry = log, EditableDate = DateTime.Today, EditableHours = "0", EditableNotes = "oil and filter" };
            var page = await Open(() => new ContentPage { BindingContext = vm });

            await Main(() => vm.SaveEditCommand.Execute(null));

            await Until(() => Top != page);
            var edited = DependencyService.Get<IRepositoryHelper>().GetMaintenanceForEngine(boat.Id, 1).Single(l => l.Notes == "oil and filter");
            Assert.Equal("cloud-log-keeper", edited.CloudBoatProfileId);
        }

        [Fact]
        public async Task EditPageRefusesABadSerialNumber()
        {
            var boat = NewCurrentBoat("Serial Check", 1);
            var profile = await Open(() => new BoatProfileReadOnlyPage(boat));
            await Tap(profile, AppResources.EditBoat);
            await Until(() => Top is BoatProfilePage);
            var edit = await Main(() => Top);
            // As the platform does when the edit page covers the profile page.
            await Main(() => { profile.SendDisappearing(); edit.SendAppearing(); });

            await Main(() => All(edit).OfType<Entry>().First(e => e.Placeholder == AppResources.SerialNumber && Shown(e)).Text = "3Z999");
            await Tap(edit, AppResources.Save);

            await Answer(AppResources.OK);
            Assert.Same(edit, await Main(() => Top));
            Assert.NotEqual("3Z999", Profiles.GetProfiles().Single(p => p.Id == boat.Id).GetEngineInfo(1).SerialNumber);
        }

        /// <summary>
        /// Connects the boat's module as the app does once the user picks it; done when the
        /// module sends the engines' RPM.
        /// </summary>
        static async Task Connect(IBoatProfile boat)
        {
            var ble = DependencyService.Get<IBLEService>();
            await ble.StartScanning();
            await Until(() => DependencyService.Get<IBLEDeviceService>().IsDeviceInRange(boat.ModuleId));
            ble.ConnectToDevice(boat.ModuleId);
            await Until(() => DependencyService.Get<IEngineService>().GetCurrentEngineData(1) is { RPM: > 0 });
        }

        [Fact]
        public async Task AUserDisconnectShowsDisconnectedAndAReconnectSetsUpOnce()
        {
            var main = await Main(() => (MainNavigationPageViewModel)((NavigationPage)TheApp().MainPage).RootPage.BindingContext);
            var boat = NewCurrentBoat("Reconnect", 2, FormsFixture.ModuleAddress);
            var ble = DependencyService.Get<IBLEService>();
            await Connect(boat);
            await Until(() => main.StatusIndicator == BLEStatusIndicator.Connected);
            await ble.Disconnect(false);
            await Until(() => main.StatusIndicator == BLEStatusIndicator.Disconnected);
            await Until(() => !ble.IsModuleConnected);
            await Main(() => { });
            Assert.Equal(BLEStatusIndicator.Disconnected, main.StatusIndicator);

            // The boat is set up now; the next connection reads its general settings only, then
            // sets up the data channels once: each set-up turns fault alerts on again.
            var setUps = 0;
            MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED, (sender, state) =>
            {
                if (state == EngineServiceStates.CHANNELSETUPCOMPLETE)
                    setUps++;
            });
            try
            {
                await Connect(boat);
                // The settings read waits 3 s (6 s for long values) on each value it asks for.
                await Task.Delay(7000);
                await Main(() => { });
                Assert.Equal(1, setUps);
            }
            finally
            {
                MessagingCenter.Unsubscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED);
                await ble.Disconnect(false);
                await Until(() => !ble.IsModuleConnected);
            }
        }

        [Fact]
        public async Task ADroppedLinkAlertsAndTheModuleBackInRangeReconnects()
        {
            var main = await Main(() => (MainNavigationPageViewModel)((NavigationPage)TheApp().MainPage).RootPage.BindingContext);
            var ble = DependencyService.Get<IBLEService>();
            await Connect(NewCurrentBoat("Out Of Range", 2, FormsFixture.ModuleAddress));
            var setUp = false;
            MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED, (sender, state) =>
                setUp |= state == EngineServiceStates.CHANNELSETUPCOMPLETE);
            try
            {
                Environment.SetEnvironmentVariable("VVM_MODULE_IN_RANGE", "0");
                await Popup<ModalDisconnectedPage>();
                Assert.Equal(BLEStatusIndicator.Disconnected, await Main(() => main.StatusIndicator));
                await Answer(AppResources.OK);
                Environment.SetEnvironmentVariable("VVM_MODULE_IN_RANGE", null);
                // Back in range, the link comes up again and the engines' channels are set up.
                await Until(() => setUp && ble.IsModuleConnected && main.StatusIndicator == BLEStatusIndicator.Connected);
            }
            finally
            {
                MessagingCenter.Unsubscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED);
                Environment.SetEnvironmentVariable("VVM_MODULE_IN_RANGE", null);
                await ble.Disconnect(false);
                await Until(() => !ble.IsModuleConnected);
            }
        }

        [Fact]
        public async Task ThePerformanceGraphShowsNoDataOnceTheModuleDisconnects()
        {
            await Main(() => TheApp());
            var ble = DependencyService.Get<IBLEService>();
            await Connect(NewCurrentBoat("Graph", 2, FormsFixture.ModuleAddress));
            try
            {
                var page = await Open(() => new RunHistPage(new RunHistoryViewModel()));
                var chart = await Main(() => All(page).OfType<BarChartRenderer>().Single());
                // The live RPM's band is drawn as a bar.
                await Until(() => All(chart).OfType<BoxView>().Any());
                await ble.Disconnect(false);
                await Until(() => Texts(chart).Any(t => t.StartsWith(AppResources.NoPerformanceDataForSeries)));
            }
            finally
            {
                await ble.Disconnect(false);
                await Until(() => !ble.IsModuleConnected);
            }
        }

        [Fact]
        public async Task FuelAdjustSavesARightAmountAtOnceAfterARefusal()
        {
            var boat = NewCurrentBoat("Fuel Adjust");
            boat.SetFuelTankCapacity(100);
            boat.SetFuelRemaining(90);
            var page = await Main(() => new FuelAdjustmentModalPage(true));
            await Main(() => PopupNavigation.Instance.PushAsync(page));
            var vm = (FuelAdjustmentModalViewModel)page.BindingContext;
            IMoment saved = null;
            MessagingCenter.Subscribe<FuelAdjustmentModalViewModel, IMoment>(this, "new moment", (sender, moment) => saved = moment);
            try
            {
                // The amounts are typed in the user's unit: 20 L would make 110 L, 5 L makes 95 L.
                await Main(() => vm.FuelAdd = FuelUnitConverters.ConvertLitersToDisplayDouble(20, 1).ToString());
                await Main(() => vm.SaveFuelAdjustCommand.Execute(null));
                await Answer(AppResources.OK);
                // An amount that is no number is refused too, and the popup stays open.
                await Main(() => vm.FuelAdd = "1.2.3");
                await Main(() => vm.SaveFuelAdjustCommand.Execute(null));
                await Answer(AppResources.OK);
                await Main(() => vm.FuelAdd = FuelUnitConverters.ConvertLitersToDisplayDouble(5, 1).ToString());
                await Main(() => vm.SaveFuelAdjustCommand.Execute(null));

                await Until(() => !PopupNavigation.Instance.PopupStack.Contains(page));
                Assert.Equal(95, Math.Round(Profiles.GetProfiles().Single(p => p.Id == boat.Id).FuelRemaining));
            }
            finally
            {
                MessagingCenter.Unsubscribe<FuelAdjustmentModalViewModel, IMoment>(this, "new moment");
                // The moment is the test's own, not the store's that other tests read.
                await Main(() => saved?.Remove());
            }
        }
    }
}
