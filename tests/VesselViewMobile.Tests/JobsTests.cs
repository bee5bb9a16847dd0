/*
 * Drives the user's jobs through the real view models and pages: checklists, maintenance logs,
 * hole-shot runs with the leaderboard, connecting a scanned module, the history timeline, and
 * moment capture. Work that touches the UI or the store is wrapped in Main, and waits on state go
 * through Until. Popups are found with Popup and filled in with Enter or Tap. The services are
 * taken from DependencyService as the app registers them, so all tests share one store and one
 * current profile. For that reason the tests clear or filter what earlier tests left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using GenericDataAccess.Profile;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.UI.Features.Module;
using VesselViewMobile.UI.Features.Moment;
using VesselViewMobile.UI.Features.Performance;
using VesselViewMobile.UI.Features.Profile;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.UI.Features.History;
using VesselViewMobile.UI.Features.History.EventDetails;
using VesselViewMobile.UI.Features.Maintenance;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.AIS;
using VesselViewMobile.UI.Features.Checklists;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xunit;
using static VesselViewMobile.Tests.Touch;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The user's jobs, through the app's view models as its pages make them, on the main thread.
    /// </summary>
    [Collection("App")]
    public class JobsTests
    {
        /// <summary>
        /// Each of these looks the service up on every use instead of caching it.
        /// </summary>
        static IRepositoryHelper Store => DependencyService.Get<IRepositoryHelper>();
        static string UserId => DependencyService.Get<ICloudService>().UserId;
        static IProfileService Profiles => DependencyService.Get<IProfileService>();
        static IDataObjectFactory Factory => DependencyService.Get<IDataObjectFactory>();
        /// <summary>
        /// The current UTC ticks serve as the timestamp argument for newly created records.
        /// </summary>
        static long Ticks => DateTime.UtcNow.Ticks;

        /// <summary>
        /// A new boat, made current as after its first connection.
        /// </summary>
        static Task<IBoatProfile> NewBoat(string name, string module = null) => Main(() =>
        {
            // With no module given, a fresh GUID keeps each test boat on its own module id.
            var boat = Factory.CreateBoatProfile(module ?? Guid.NewGuid().ToString("N"), 1, name, "", Ticks);
            Profiles.AddNewProfile(boat);
            return boat;
        });

        [Fact]
        public async Task ChecklistsAreAddedTickedClearedAndDeleted()
        {
            // The checklist section exercises three rules: a blank name is refused, ticks are
            // stored per day, and deleting a synced list marks it for the next sync.
            var lists = await Main(() => new CheckListMainViewModel());
            await Main(() => lists.AddListCommand.Execute(null));
            var name = await Popup<ModalEntryPage>();
            // A name of only a space is refused with the prompt's warning, so the entry page stays
            // open for the second try.
            await Enter(name, " ", AppResources.Save);
            Assert.Contains(AppResources.PleaseEnterNameForNewChecklist, await Main(() => Texts(name).ToList()));
            await Enter(name, "Launch Day", AppResources.Save);
            await Until(() => lists.CheckLists.Any(l => l.Name == "Launch Day"));
            var list = lists.CheckLists.Single(l => l.Name == "Launch Day");

            // Today's list: an item added, ticked, then all cleared.
            var day = await Main(() => new CheckListDetailViewModel(list, DateTime.Today));
            await Main(() => day.AddItemCommand.Execute(null));
            await Enter(await Popup<ModalEntryPage>(), "Bilge plug", AppResources.Save);
            await Until(() => day.CheckListItems.Any(i => i.MasterItem.Name == "Bilge plug"));
            await Main(() => day.CheckTapCommand.Execute(day.CheckListItems.Single()));
            // Reads the tick from the stored day checklist for today, not from the view model's
            // item, so the assertion covers what was saved.
            Func<bool> ticked = () => list.DayChecklists.Single(d => d.Date.Date == DateTime.Today).GetItems().Single().Checked;
            Assert.True(await Main(ticked));
            await Main(() => day.ClearCommand.Execute(null));
            Assert.False(await Main(ticked));

            // Deleted after a sync: the deletion is left for the next sync to send.
            await Main(() => list.SetIsSynced(true));
            await Main(() => lists.RemoveList(list));
            Assert.DoesNotContain(lists.CheckLists, l => l.Name == "Launch Day");
            // Removing a list that was marked synced clears that mark, which leaves the deletion
            // pending for upload.
            Assert.False(await Main(() => list.IsSynced));

            // The AIS page makes its checklist the first time only.
            await Main(() => new AISViewModel());
            // The second construction checks that the AIS checklist is not created again, so
            // exactly one list with that name remains.
            await Main(() => new AISViewModel());
            Assert.Single(await Main(() => Store.GetAllFromRepository<IMasterChecklist>(UserId).Where(l => l.Name == "Aquatic Invasive Species Prevention").ToList()));
        }
    
        [Fact]
        public async Task MaintenanceIsLoggedWithinTheEngineHoursThenEditedAndDeleted()
        {
            await Shown();
            var boat = await NewBoat("Service Log");
            // Engine 1 is given 100 runtime hours, so a log at 150 hours is refused and one at 90
            // is accepted.
            await Main(() => Profiles.SetRuntimes(100, 0, 0, 0));
            var log = await Main(() => new MaintenanceViewModel(1));
            await Main(() =>
            {
                log.MaintenanceItems.First(i => i.MaintenanceType == "Belt").Inspected = true;
                log.LogHours = "150";
                log.SaveLogCommand.Execute(null);
            });
            var refused = await Popup<ModalAlertPage>();
            Assert.Contains(AppResources.CannotExceedCurrentEngineHours, await Main(() => Texts(refused).ToList()));
            await Tap(refused, AppResources.OK);
            await Main(() =>
            {
                log.LogHours = "90";
                log.SaveLogCommand.Execute(null);
            });
            await Until(() => log.LogEntries.Count == 1);
            var entry = log.LogEntries.Single();
            Assert.Equal(90, entry.HoursAtService);

            // Edited: kept as a new entry with the new hours. Deleted after asking.
            var detail = new MaintenanceDetailPage(entry);
            await Push(detail);
            await Tap(detail, AppResources.EditMaintenance);
            // Editing is checked through the detail page's own button and the edit view it pushes.
            // Saving 95 hours then returns to the detail page.
            await Until(() => Top is EditMaintenanceView);
            await Enter(Top, "95", AppResources.Save);
            await Until(() => Top == detail);
            // Contains, not Equal, because the edit is kept as a further entry beside the one
            // logged at 90.
            Assert.Contains(95, await Main(() => Store.GetMaintenanceForEngine(boat.Id, 1).Select(l => l.HoursAtService).ToList()));
            await Tap(detail, AppResources.Delete);
            await Tap(await Popup<ModalAlertPage>(), AppResources.Delete);
            // The delete is confirmed in a second alert. The wait ends once no stored log for
            // engine 1 has the deleted entry's Id.
            await Until(() => !Store.GetMaintenanceForEngine(boat.Id, 1).Any(l => l.Id == entry.Id));
        }
    
        /// <summary>
        /// A GPS fix, as the location service sends it.
        /// </summary>
        static Task Fix(DateTimeOffset time, double mph) => Main(() =>
            MessagingCenter.Send(DependencyService.Get<ILocationService>(), LocationConstants.GEOLOCATION_UPDATED, new GeoLocationPosition { Speed = mph, TimeStamp = time }));

        [Fact]
        public async Task AHoleShotRunIsSavedAndRankedOnTheLeaderboardUntilReset()
        {
            await Shown();
            var boat = await NewBoat("Hole Shot");
            var start = DateTimeOffset.Now;
            // Earlier runs to 30: only these two.
            await Main(() =>
            {
                // Runs at 30 mph from earlier tests are marked deleted, so the board ranks only
                // the two seeded runs and the new one.
                Store.GetAllFromRepository<IPerformanceRun>().Where(r => r.Speed == 30).ToList().ForEach(r => r.SetIsDeleted(true));
                // Run times are in milliseconds, and the fixes below produce 4000, which falls
                // between these two.
                foreach (var time in new[] { 5000, 3000 })
                    DependencyService.Get<IDataObjectFactory>().CreatePerformanceRunFromCloud(null, boat, start.AddDays(-1), 30, time, "", DateTime.UtcNow.Ticks, UserId).Save();
            });
            var page = await Main(() => new PerfRunPage());
            await Main(() => ((PerfRunViewModel)page.BindingContext).SpeedThreshold = 30);
            await Push(page);
            // The clock starts at the last fix at rest and stops at the first at the target speed.
            await Fix(start, 0);
            await Fix(start.AddSeconds(1), 15);
            // The timer runs from the 0 mph fix at start to this 31 mph fix at +4 s: 4000 ms. The
            // 15 mph fix at +1 s neither restarts nor stops it.
            await Fix(start.AddSeconds(4), 31);
            await Until(() => Top is LeaderboardPage);
            var board = await Main(() => (LeaderboardViewModel)Top.BindingContext);
            Assert.Equal((4000, boat.Id), (board.LastRun.Time, board.LastRun.ProfileId));
            // Sorted fastest first, the new 4000 ms run is second, and that slot is the one
            // highlighted.
            Assert.Equal(new[] { 3000, 4000, 5000 }, new[] { board.Run1, board.Run2, board.Run3 }.Select(r => r.Time));
            Assert.True(board.Run2Highlight);

            // Reset removes the board's runs and marks every stored 30 mph run deleted.
            await Main(() => board.ResetCommand.Execute(null));
            Assert.Null(board.Run1);
            Assert.Empty(await Main(() => Store.GetAllFromRepository<IPerformanceRun>().Where(r => r.Speed == 30 && !r.IsDeleted).ToList()));
        }
    
        /// <summary>
        /// The alert on top shows the text; OK closes it.
        /// </summary>
        static async Task Alerted(string text)
        {
            // Waits for the alert, checks that its text is shown, and closes it with OK.
            var alert = await Popup<ModalAlertPage>();
            Assert.Contains(text, await Main(() => Texts(alert).ToList()));
            await Tap(alert, AppResources.OK);
        }

        [Fact]
        public async Task TheScannedModuleIsConnectedUnderANewUniquelyNamedBoat()
        {
            await Shown();
            // After this and the next line exactly one boat exists, so choosing the module offers
            // the profile choice popup instead of creating a boat straight away.
            await Main(() => Profiles.RemoveAllProfiles());
            await NewBoat("Sea Ray");
            var scan = new ScanForDevicePage();
            await Push(scan);
            await Main(scan.SendAppearing);
            var devices = ((ScanForDeviceViewModel)scan.BindingContext).Devices;
            // The second argument names what is awaited when the wait times out.
            await Until(() => devices.Any(d => d.Address == FormsFixture.ModuleAddress), "The module");
            await Main(() => ((ScanForDeviceViewModel)scan.BindingContext).SelectedItem = devices.First(d => d.Address == FormsFixture.ModuleAddress));
            // The user has a boat already: a new one for this module.
            var choice = await Popup<ProfileChoiceModalPage>();
            await Main(() => ((ProfileChoiceModalViewModel)choice.BindingContext).NewProfileCommand.Execute(null));
            await Until(() => Top is BoatProfilePage);
            var form = Top;
            try
            {
                // Three saves go through the rules in order: an empty name, a name already in use
                // ("Sea Ray"), then an unused name that connects.
                await Enter(form, "", AppResources.Save);
                await Alerted(AppResources.BoatNameRequiredPleaseTryAgain);
                await Enter(form, "Sea Ray", AppResources.Save);
                await Alerted(AppResources.ProfileAlreadyExistsPleaseTryAgain);
                await Enter(form, "Bayliner", AppResources.Save);
                // Success is known when the form has left the top and the store's LastConnection
                // holds the module's address.
                await Until(() => Top != form && Store.GetProperty("LastConnection") == FormsFixture.ModuleAddress, "The connection");
                Assert.Equal(("Bayliner", FormsFixture.ModuleAddress), await Main(() => (Profiles.Current.BoatName, Profiles.Current.ModuleId)));
                Assert.True(DependencyService.Get<IBLEService>().IsModuleConnected);
            }
            finally
            {
                // Disconnecting in finally keeps the module free for later tests even when an
                // assertion fails.
                await DependencyService.Get<IBLEService>().Disconnect(false);
                await Until(() => !DependencyService.Get<IBLEService>().IsModuleConnected);
            }
        }
    
        [Fact]
        public async Task TheHistoryListsThisMonthsMomentsLogsAndTickedChecklistsByKind()
        {
            var boat = await NewBoat("Timeline");
            // A moment, a maintenance log and a checklist with a ticked item are saved with the
            // current date, so all three fall in this month's group.
            var (moment, log, day) = await Main(() =>
            {
                var geo = Factory.CreateGeoMoment(UserId, Ticks);
                geo.TimeStamp = DateTimeOffset.Now;
                geo.Save();
                var service = Factory.CreateMaintenanceLogEntry(DateTime.Now, "impeller", 10, 1, boat.Id, UserId, Ticks);
                service.Save();
                var list = Factory.CreateMasterChecklist(UserId, Ticks, "Trailer");
                list.Save();
                var item = Factory.CreateMasterChecklistItem(UserId, Ticks, "Straps", 0, list);
                item.Save();
                var today = Factory.CreateDayChecklist(DateTimeOffset.Now, UserId, Ticks, list);
                today.Save();
                Factory.CreateDayChecklistItem(Ticks, today, item, true).Save();
                return (geo, service, today);
            });
            var history = await Main(() => new HistoryMainViewModel());
            await Main(() => history.FilterCommand.Execute(HistoryMainViewModel.FILTER_ALL));
            // The first group is the current month and is expanded, which holds because the
            // records above were all dated now.
            var month = history.Items.First();
            Assert.Equal((DateTime.Today.Year, DateTime.Today.Month, true), (month.Year, month.Month, month.Expanded));
            var shown = month.Dates.SelectMany(d => d.Events).ToList();
            Assert.Contains(shown, e => (e as SummaryMoment)?.InnerMoment.Id == moment.Id);
            Assert.Contains(shown, e => (e as SummaryMaintenanceLog)?.InnerMaintLog.Id == log.Id);
            Assert.Contains(shown, e => (e as SummaryChecklist)?.InnerChecklist.Id == day.Id);

            // With the maintenance filter, every loaded event has the Maintenance type and the log
            // saved above is still among them.
            await Main(() => history.FilterCommand.Execute(HistoryMainViewModel.FILTER_MAINTENANCE));
            Assert.All(history.AllLoadedEvents, e => Assert.Equal(CalendarEventType.Maintenance, e.Type));
            Assert.Contains(history.AllLoadedEvents, e => (e as SummaryMaintenanceLog)?.InnerMaintLog.Id == log.Id);
        }
    
        [Fact]
        public async Task EachKindOfMomentIsSavedWhereTheBoatIs()
        {
            await Shown();
            var saved = new List<IMoment>();
            // Saved moments arrive through the "new moment" message, and they are collected here
            // in send order.
            MessagingCenter.Subscribe<MomentCaptureViewModel, IMoment>(this, "new moment", (sender, moment) => saved.Add(moment));
            try
            {
                // The user let the app keep pictures on the phone before.
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                // The Location kind is stored with the Geo type, so the expected types at the end
                // differ in their first entry.
                foreach (var kind in new[] { MomentType.Location, MomentType.Fish, MomentType.Hazard, MomentType.Photo })
                {
                    var capture = await Main(() => new MomentCaptureViewModel(kind));
                    await Push(new MomentCapturePage(capture));
                    // Saving waits until the capture has a non-zero GPS position, and the Photo
                    // kind also waits until the camera returns an image.
                    await Until(() => capture.NonZeroLocation, "The GPS");
                    if (kind == MomentType.Photo)
                    {
                        await Main(() => capture.TakePhotoCommand.Execute(null));
                        await Until(() => capture.ImageSelected, "The camera");
                    }
                    await Main(() =>
                    {
                        // The description "<kind> here" is what later matches each stored moment
                        // to its kind. FishType is set for every kind but checked only on the Fish
                        // moment.
                        capture.MomentText = kind + " here";
                        capture.FishType = "Walleye";
                        capture.SaveCommand.Execute(null);
                    });
                }
                await Until(() => saved.Count == 4);
                Assert.Equal(new[] { MomentType.Geo, MomentType.Fish, MomentType.Hazard, MomentType.Photo }, saved.Select(m => m.Type));
                // The phone's GPS has the boat at rest in Chicago.
                Assert.All(saved, m => Assert.Equal((41.8781, -87.6298), (Math.Round(m.Latitude, 4), Math.Round(m.Longitude, 4))));
                Assert.Equal("Walleye", ((IFishMoment)saved[1]).FishType);
                // The store is read over a window of one hour on either side of now, which takes
                // in all four moments just saved.
                var stored = await Main(() => Store.GetSpanOfMoments(DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), UserId));
                Assert.All(saved, m => Assert.Contains(stored, s => s.Id == m.Id && s.Description == m.Type + " here"));
                // The photo moment's ImagePath must point to a file that exists on disk.
                Assert.True(File.Exists(stored.Single(s => s.Id == saved[3].Id).ImagePath));
            }
            finally
            {
                // Unsubscribing in finally stops this handler from collecting moments sent by
                // later tests.
                MessagingCenter.Unsubscribe<MomentCaptureViewModel, IMoment>(this, "new moment");
            }
        }
    }
}
