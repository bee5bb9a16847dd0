using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using GenericDataAccess.Dealer;
using GenericDataAccess.Faults;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using RealmDAL;
using TK.CustomMap;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Map;
using VesselViewMobile.Core.Map.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Push;
using VesselViewMobile.Core.Weather;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared.Location;
using VesselViewMobile.Shared.Location.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The app's jobs that need its servers, run through its services against the local stand-in
    /// (stubs/CloudServer). Each test starts on a newly installed phone (its own app folder) with
    /// a new user set up for the sign-in stand-in.
    /// </summary>
    [Collection("App")]
    public class CloudTests : IAsyncLifetime
    {
        /// <summary>
        /// The test position for map searches, weather and GPS fixes; the push test expects it
        /// registered as "41.8781,-87.6298".
        /// </summary>
        static readonly Position Chicago = new Position(41.8781, -87.6298);

        /// <summary>
        /// Read when the instance is made, before InitializeAsync replaces it, so DisposeAsync can
        /// restore it. If it was null, restoring it removes the variable.
        /// </summary>
        readonly string _previousUser = Environment.GetEnvironmentVariable("VVM_SIGNIN_USER");

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one.
        /// </summary>
        public CloudTests()
        {
            CloudStandIn.Start();
        }

        /// <summary>
        /// Each of these properties resolves its service through DependencyService on every use.
        /// </summary>
        static ICloudService Cloud => DependencyService.Get<ICloudService>();
        static ISyncService Sync => DependencyService.Get<ISyncService>();
        static IRepositoryHelper Store => DependencyService.Get<IRepositoryHelper>();
        /// <summary>
        /// The cast throws InvalidCastException if the registered factory is not a
        /// RealmObjectFactory.
        /// </summary>
        static RealmObjectFactory Factory => (RealmObjectFactory)DependencyService.Get<IDataObjectFactory>();
        static IProfileService Profiles => DependencyService.Get<IProfileService>();
        /// <summary>
        /// UTC ticks at the moment of the call, passed as the timestamp argument of the factory
        /// calls below.
        /// </summary>
        static long Now => DateTime.UtcNow.Ticks;

        public Task InitializeAsync()
        {
            NewPhone();
            Environment.SetEnvironmentVariable("VVM_SIGNIN_USER", "user-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("VVM_SIGNIN_GIVEN_NAME", "Grace");
            Environment.SetEnvironmentVariable("VVM_SIGNIN_FAMILY_NAME", "Hopper");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Logs out before the folder is switched back. The given and family name variables are
        /// left set; only the data folder and the user are restored.
        /// </summary>
        public async Task DisposeAsync()
        {
            await Cloud.LogOut();
            Environment.SetEnvironmentVariable("VVM_DATA_DIR", FormsFixture.DataFolder);
            Environment.SetEnvironmentVariable("VVM_SIGNIN_USER", _previousUser);
        }

        /// <summary>
        /// Switches to a phone of its own: a new, empty app folder.
        /// </summary>
        static string NewPhone()
        {
            // A new folder named phone- plus 32 hex digits under the fixture's data folder;
            // nothing is copied into it, so the phone starts empty.
            var folder = Path.Combine(FormsFixture.DataFolder, "phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("VVM_DATA_DIR", folder);
            return folder;
        }

        /// <summary>
        /// GET /_stub/logs returns JSON; tests index its PushRegistrations by install id and search
        /// its ReadReceipts array by token.
        /// </summary>
        static async Task<JsonNode> ServerLogs() => JsonNode.Parse(await CloudStandIn.Http.GetStringAsync(CloudStandIn.Url + "/_stub/logs"));

        static IBoatProfile NewBoat(string name)
        {
            // The first 6 bytes of a new GUID as hex pairs joined by colons, e.g.
            // 4F:0A:9C:11:7E:D2, so every boat gets its own module id.
            var module = string.Join(":", Guid.NewGuid().ToByteArray().Take(6).Select(b => b.ToString("X2")));
            // Two engines, owned by the signed-in user; Cloud.UserId is empty while signed out, so
            // callers sign in first.
            var boat = Factory.CreateBoatProfile(module, 2, name, Cloud.UserId, Now);
            Profiles.AddNewProfile(boat);
            return boat;
        }

        [Fact]
        public async Task SignInLoadsOrMakesTheProfileAndEditsReachTheServer()
        {
            var shownProfilePage = 0;
            // Counts how often the cloud service asks for the profile page; only the first sign-in
            // of a new user should ask.
            MessagingCenter.Subscribe<ICloudService>(this, "ShowUserProfilePage", _ => shownProfilePage++);
            try
            {
                // A new user: the profile is made from the account and the profile page is shown.
                Assert.Equal((true, "success"), await Cloud.LoginAsync());
                Assert.True(Cloud.IsUserAuthenticated);
                Assert.Equal(Environment.GetEnvironmentVariable("VVM_SIGNIN_USER"), Cloud.UserId);
                Assert.Equal(("Grace", "Hopper"), (Cloud.UserProfile.FirstName, Cloud.UserProfile.LastName));
                Assert.Equal(1, shownProfilePage);

                // The padded first name comes back as "Ada" on the next sign-in, so it is stored
                // trimmed.
                Assert.True(await Cloud.UpdateUserProfile(" Ada ", "Lovelace", true));

                await Cloud.LogOut();
                Assert.False(Cloud.IsUserAuthenticated);
                // Signed out, the id and provider read as empty strings and profile edits are
                // refused.
                Assert.Equal("", Cloud.UserId);
                Assert.False(await Cloud.UpdateUserProfile("Nobody", "Signed-in", false));
                Assert.Equal("", Cloud.UserProvider);

                // Signing in again loads the edited profile from the server.
                Assert.Equal((true, "success"), await Cloud.LoginAsync());
                Assert.Equal(("Ada", "Lovelace", true), (Cloud.UserProfile.FirstName, Cloud.UserProfile.LastName, Cloud.UserProfile.SpamMe));
                // Still 1: an existing profile does not bring the page up again.
                Assert.Equal(1, shownProfilePage);
            }
            finally
            {
                MessagingCenter.Unsubscribe<ICloudService>(this, "ShowUserProfilePage");
            }
        }

        [Fact]
        public async Task SyncUploadsEachKindAndTheUsersOtherPhoneReceivesIt()
        {
            // Kept so the test can switch back to this phone at the end.
            var firstPhone = Environment.GetEnvironmentVariable("VVM_DATA_DIR");
            await Cloud.LoginAsync();
            var user = Cloud.UserId;

            var boat = NewBoat("Harbor Hopper");
            // Engine 1's serial number travels with the boat and is checked on the second phone.
            boat.GetEngineInfo(1).SetSerialNumber("1B234567");
            // A maintenance entry from three days ago, with 120 hours at service and one checked
            // item, "Oil".
            var log = Factory.CreateMaintenanceLogEntry(DateTime.Today.AddDays(-3), "oil changed", 120, 1, boat.Id, user, Now);
            log.Save();
            Factory.CreateItemLogEntry(log, true, true, "Oil", user, Now).Save();
            // Fault 1204 with failure type 3.
            Profiles.AddFault(new Fault(new UniversalFault { FaultType = FaultType.Universal, FaultId = 1204, FailureTypeId = 3, Position = Engine.Engine1, IsActive = true, TimeStamp = DateTime.UtcNow }));
            // The fault is saved on the main thread.
            MainLooper.Invoke(() => { });
            // A checklist with one item, then a day's copy of it with that item ticked; the day
            // keeps the checklist as its parent.
            var checklist = Factory.CreateMasterChecklist(user, Now, "Sunset Cruise");
            checklist.Save();
            var checklistItem = Factory.CreateMasterChecklistItem(user, Now, "Life jackets", 1, checklist);
            checklistItem.Save();
            var day = Factory.CreateDayChecklist(DateTimeOffset.Now.Date, user, Now, checklist);
            day.Save();
            Factory.CreateDayChecklistItem(Now, day, checklistItem, true).Save();
            // A run on this boat with speed 42 and time 18500, the values read back on the other
            // phone.
            var run = Factory.CreatePerformanceRun(boat, DateTimeOffset.UtcNow, 42, 18500, "calm water", Now, user);
            run.Save();
            var geo = Factory.CreateGeoMoment(user, Now);
            geo.TimeStamp = DateTimeOffset.UtcNow;
            geo.Description = "Quiet cove";
            geo.Latitude = Chicago.Latitude;
            geo.Longitude = Chicago.Longitude;
            geo.Type = MomentType.Location;
            geo.Save();
            var fish = Factory.CreateFishMoment("Walleye", 22.5f, user, Now);
            fish.TimeStamp = DateTimeOffset.UtcNow;
            fish.Type = MomentType.Fish;
            fish.Save();
            var fuel = Factory.CreateFuelMoment(DateTime.UtcNow, "Topped up", Chicago.Latitude, Chicago.Longitude, boat.Id, 100, 20, user, Now);
            fuel.Save();

            // One sync uploads every kind made above.
            await Sync.SyncUserData();

            Assert.All(new IUntrackedSyncable[] { boat, log, checklist, checklistItem, day, run, geo, fish, fuel }, r => Assert.True(r.IsSynced));
            var engines = Store.GetAllFromRepository<IEngineInfo>(user);
            // The store holds four engine records for this user, and each must be uploaded.
            Assert.Equal(4, engines.Count);
            Assert.All(engines, e => Assert.True(e.IsSynced));
            Assert.True(Assert.Single(Store.GetAllFromRepository<IRealmFault>()).IsSynced);

            // The same user on another phone.
            NewPhone();
            // The user signs in again on the new folder, and the sync then downloads.
            Assert.Equal((true, "success"), await Cloud.LoginAsync());
            await Sync.SyncUserData();

            // Downloaded records keep the ids they had on the first phone, so the same keys find
            // them.
            var copy = Store.GetByKey<IBoatProfile>(boat.Id);
            Assert.Equal(("Harbor Hopper", 2, boat.CloudId), (copy.BoatName, copy.NumberOfEngines, copy.CloudId));
            Assert.Equal("1B234567", copy.GetEngineInfo(1).SerialNumber);
            var logCopy = Store.GetByKey<IMaintenanceLogEntry>(log.Id);
            Assert.Equal(("oil changed", 120), (logCopy.Notes, logCopy.HoursAtService));
            // The fault's key joins FaultId and FailureTypeId: 1204 and 3 give "1204-3".
            Assert.Equal("1204-3", Assert.Single(Store.GetAllFromRepository<IRealmFault>()).FaultKey);
            var checklistCopy = Store.GetAllFromRepository<IMasterChecklist>(user).Single(c => c.Id == checklist.Id);
            Assert.Equal("Life jackets", Assert.Single(checklistCopy.MasterListItems).Name);
            Assert.Equal(checklist.Id, Store.GetAllFromRepository<IDayChecklist>(user).Single(d => d.Id == day.Id).Parent.Id);
            Assert.Equal((42, 18500, boat.Id), Store.GetAllFromRepository<IPerformanceRun>(user).Select(r => (r.Speed, r.Time, r.ProfileId)).Single());
            Assert.Equal("Quiet cove", Store.GetAllFromRepository<IMoment>(user).Single(m => m.Id == geo.Id).Description);
            Assert.Equal("Walleye", Store.GetAllFromRepository<IFishMoment>(user).Single(m => m.Id == fish.Id).FishType);
            Assert.Equal(boat.Id, Store.GetAllFromRepository<IFuelMoment>(user).Single(m => m.Id == fuel.Id).RealmBoatProfileId);

            // A boat deleted on this phone leaves the first one too.
            Profiles.DeleteProfile(copy);
            await Sync.SyncUserData();
            Assert.Null(Store.GetByKey<IBoatProfile>(boat.Id));
            // Back on the first phone's folder no new sign-in is done; the next sync brings the
            // deletion down.
            Environment.SetEnvironmentVariable("VVM_DATA_DIR", firstPhone);
            await Sync.SyncUserData();
            Assert.Null(Store.GetByKey<IBoatProfile>(boat.Id));
        }

        [Fact]
        public async Task APauseWithinTwoMinutesOfASyncIsSkippedAndAResumeSyncs()
        {
            await Cloud.LoginAsync();
            // This sync starts the two-minute window.
            await Sync.SyncUserData();
            var boat = NewBoat("Late Addition");

            // A pause (false) this soon afterwards is skipped, so the boat added since stays
            // unsynced.
            await Sync.SyncOnAppStateChange(false);
            Assert.False(Store.GetByKey<IBoatProfile>(boat.Id).IsSynced);

            // A resume (true) syncs even inside the window.
            await Sync.SyncOnAppStateChange(true);
            Assert.True(Store.GetByKey<IBoatProfile>(boat.Id).IsSynced);
        }

        /// <summary>
        /// The pins the map shows after a refresh of one kind of place.
        /// </summary>
        static async Task<List<TKCustomMapPin>> ShownPins(POIType type)
        {
            // Continuations run asynchronously, so the test does not resume inside the map
            // service's MessagingCenter send.
            var shown = new TaskCompletionSource<List<TKCustomMapPin>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // A subscriber object of its own, so the Unsubscribe below removes only this
            // subscription.
            var listener = new object();
            MessagingCenter.Subscribe<IMapService, PinCollectionUpdate>(listener, MapService.MAP_PINS_UPDATED, (sender, update) =>
            {
                // Updates for other kinds of place, or ones that hide pins, are ignored; only the
                // first match counts.
                if (update.Type == type && update.ShowPins)
                    shown.TrySetResult(update.Pins);
            });
            try
            {
                DependencyService.Get<IMapService>().RefreshPOI(type, Chicago, true);
                // Throws TimeoutException after 30 s without a matching update; the finally
                // unsubscribes either way.
                return await shown.Task.WaitAsync(TimeSpan.FromSeconds(30));
            }
            finally
            {
                MessagingCenter.Unsubscribe<IMapService, PinCollectionUpdate>(listener, MapService.MAP_PINS_UPDATED);
            }
        }

        [Fact]
        public async Task DealersAreFoundNearestFirstWithinTheRadiusAndPreferredOnesSync()
        {
            var keyLargo = await Cloud.GetLocationFromQuery("Key Largo");
            var dealers = await Cloud.GetDealers(keyLargo.lat, keyLargo.lng);
            // Only two dealers lie within the radius of Key Largo, nearest first.
            Assert.Equal(new[] { "D1006", "D1005" }, dealers.Select(d => d.Id));
            Assert.True(dealers[0].Miles < dealers[1].Miles);
            Assert.Null(await Cloud.GetLocationFromQuery("Atlantis"));

            var info = await Cloud.GetDealerById("D1003");
            Assert.Equal(("Harbor Point Marine", "Milwaukee"), (info.Name, info.City));
            Assert.Contains("Rigging", info.Services);

            // Near Chicago the map pins the three dealers within the radius (Fond du Lac is
            // further), and one is made the user's preferred dealer.
            await Cloud.LoginAsync();
            // Dealer updates carry DealerPin pins; the cast throws on any other pin type.
            var pins = (await ShownPins(POIType.dealer)).Cast<DealerPin>().ToList();
            Assert.Equal(new[] { "D1001", "D1002", "D1003" }, pins.Select(p => p.DealerId));
            // Making the first pin preferred stores it locally, unsynced until
            // SyncPreferredDealers runs.
            pins[0].PreferredDealerCommand.Execute(null);
            Assert.False(Store.GetByKey<IPreferredDealer>("D1001").IsSynced);

            await Sync.SyncPreferredDealers();
            // After that sync the record also carries the dealer's name and city.
            var preferred = Store.GetByKey<IPreferredDealer>("D1001");
            Assert.True(preferred.IsSynced);
            Assert.Equal(("Lakefront Marine Service", "Chicago"), (preferred.Name, preferred.City));
        }

        [Fact]
        public async Task AFaultIsDecodedInThePhonesLanguage()
        {
            await Cloud.LoginAsync();
            // Engine2 comes back as EnginePosition 2, and the software version passed in is kept
            // on the result.
            var overheat = new UniversalFault { FaultType = FaultType.Universal, FaultId = 1204, FailureTypeId = 3, ActionId = 41, ShortId = 510, LongId = 910, Position = Engine.Engine2, IsActive = true, TimeStamp = DateTime.UtcNow };

            var fault = await Cloud.DecodeFault(overheat, "8.2");

            Assert.Equal(("Engine temperature", "Above limit", "Engine overheat"), (fault.FaultTypeText, fault.FailureTypeText, fault.ShortText));
            Assert.Equal(("1204-3", 2, "8.2"), (fault.FaultKey, fault.EnginePosition, fault.SoftwareVersion));
            Assert.True(fault.IsTranslationComplete);
        }

        [Fact]
        public async Task AnUnknownFaultOrASignedOutUserGetsAHintInstead()
        {
            var unknown = new UniversalFault { FaultType = FaultType.Universal, FaultId = 9999, FailureTypeId = 1, Position = Engine.Engine1, IsActive = true, TimeStamp = DateTime.UtcNow };

            // Signed out, the action text asks the user to log in for details.
            var signedOut = await Cloud.DecodeFault(unknown, "8.2");
            Assert.Equal(AppResources.FaultLogInToAccessDetailedInfo, signedOut.ActionText);

            await Cloud.LoginAsync();
            var notKnown = await Cloud.DecodeFault(unknown, "8.2");
            Assert.Equal(AppResources.FaultCheckWithTechnicianForMoreInfo, notKnown.ActionText);
            // An unknown fault leaves the translation marked incomplete.
            Assert.False(notKnown.IsTranslationComplete);
        }

        /// <summary>
        /// The same request as in AppTests: with the app at build 183, 184/170 gives an optional
        /// update and 185/184 a mandatory one.
        /// </summary>
        static Task Release(int build, int minimumBuild, bool mandatory) =>
            CloudStandIn.Http.PostAsync(CloudStandIn.Url + "/_stub/release",
                new StringContent($"{{\"Build\":{build},\"MinimumBuild\":{minimumBuild},\"Mandatory\":{(mandatory ? "true" : "false")}}}", Encoding.UTF8, "application/json"));

        [Fact]
        public async Task TheUpdateCheckTellsNoneOptionalOrMandatory()
        {
            try
            {
                // With the release at 183, this build, nothing is offered.
                var answer = await Cloud.CheckForUpdates();
                Assert.Equal((false, false), (answer.IsUpdateAvailable, answer.IsMandatory));

                await Release(184, 170, false);
                answer = await Cloud.CheckForUpdates();
                Assert.Equal((true, false), (answer.IsUpdateAvailable, answer.IsMandatory));

                // This build (183) is below the new release's minimum.
                await Release(185, 184, false);
                answer = await Cloud.CheckForUpdates();
                Assert.Equal((true, true), (answer.IsUpdateAvailable, answer.IsMandatory));
            }
            finally
            {
                // Resets the release so the other tests see no update.
                await Release(183, 170, false);
            }
        }

        [Fact]
        public async Task WeatherIsShownForThePosition()
        {
            var weather = DependencyService.Get<IWeatherService>();

            await weather.SetLocation(new GeoLocationPosition { Latitude = Chicago.Latitude, Longitude = Chicago.Longitude });

            // Temperatures, pressure and weather code all come back as strings.
            var now = weather.CurrentWeather;
            Assert.Equal(("21", "70", "1016", "116"), (now.CurrentTempC, now.CurrentTempF, now.PressureMillibars, now.WeatherCode));
            Assert.Equal(("12", "SW"), (weather.BriefCurrentWeather.WindSpeed, weather.BriefCurrentWeather.WindDirCompass));
            // Sunrise and sunset are in 12-hour form.
            Assert.EndsWith("AM", now.Sunrise);
            Assert.EndsWith("PM", now.Sunset);
        }

        [Fact]
        public async Task PlacesNearThePositionArePinnedWithTheirDetails()
        {
            // Marinas near Chicago, in the order the map lists them.
            var marinas = await ShownPins(POIType.marina);
            Assert.Equal(new[] { "Monroe Harbor Marina", "DuSable Harbor Marina" }, marinas.Select(p => p.Title));

            var dusable = (GoogleSourcedPin)marinas[1];
            // Details are fetched on demand and written onto the pin object itself.
            await DependencyService.Get<IMapService>().PinGetDetails(dusable);
            Assert.Equal(("+1 312-555-0201", "http://dusable-harbor.example"), (dusable.Phone, dusable.Url));
        }

        [Fact]
        public async Task ThePhoneRegistersForPushAndSendsAReadReceipt()
        {
            // A fresh token for each run, so the server record found belongs to this test.
            var token = "fcm-" + Guid.NewGuid().ToString("N");
            // The server keys registrations by this install id.
            var installId = (await Microsoft.AppCenter.AppCenter.GetInstallIdAsync()).ToString();

            Assert.True(await Cloud.RegisterForPush(token, PushPlatform.fcm));
            var registration = (await ServerLogs())["PushRegistrations"][installId];
            // The first tag names the phone's language, "lang_en" for English.
            Assert.Equal((token, "fcm", "lang_en"), ((string)registration["pushChannel"], (string)registration["platform"], (string)registration["tags"][0]));
            Assert.Equal("true", await SecureStorage.GetAsync("PUSH_REG_SUCCESS"));

            // A receipt for notification 7001 answered "OK"; its token tells it apart from other
            // runs' receipts.
            Assert.True(await Cloud.PushReadReciept(7001, "OK", "receipt-" + token));
            var receipt = (await ServerLogs())["ReadReceipts"].AsArray().Single(r => (string)r["token"] == "receipt-" + token);
            Assert.Equal((7001, installId, "OK"), ((int)receipt["pushNotificationId"], (string)receipt["installId"], (string)receipt["responseId"]));
        }

        /// <summary>
        /// The phone's GPS, as the sender of its fixes.
        /// </summary>
        class Gps : ILocation
        {
            /// <summary>
            /// Reports that it is enabled and listening, and starting or stopping succeeds at once,
            /// so any user of it sees a working GPS.
            /// </summary>
            public bool IsLocationEnabled => true;
            public bool IsLocationListening => true;
            public Task<bool> InitLocationService(TimeSpan minimumTime, double distance, bool includeHeading) => Task.FromResult(true);
            public Task<bool> StopLocationService() => Task.FromResult(true);
            public Task RequestCurrentPosition() => Task.CompletedTask;

            public void Fix(double latitude, double longitude)
            {
                // Publishes a "LocationUpdate" message with this object as the ILocation sender,
                // so that message's subscribers receive the position.
                MessagingCenter.Send<ILocation, LocationPosition>(this, "LocationUpdate", new LocationPosition { Latitude = latitude, Longitude = longitude, TimeStamp = DateTimeOffset.UtcNow });
            }
        }

        [Fact]
        public async Task PushIsRegisteredAgainOnlyWhenThePhoneMovesToAnotherState()
        {
            // The result is discarded: the call is made so the location service exists before the
            // first fix is sent.
            DependencyService.Get<ILocationService>();
            var gps = new Gps();
            var token = "fcm-" + Guid.NewGuid().ToString("N");
            var installId = (await Microsoft.AppCenter.AppCenter.GetInstallIdAsync()).ToString();
            // The registration's metadata location is the latitude and longitude of the fix,
            // joined by a comma.
            async Task<string> RegisteredLocation() => (string)(await ServerLogs())["PushRegistrations"][installId]["metadata"]["location"];

            // A fix in Illinois comes in before the first registration.
            gps.Fix(Chicago.Latitude, Chicago.Longitude);
            await Cloud.RegisterForPush(token, PushPlatform.fcm);
            Assert.Equal("41.8781,-87.6298", await RegisteredLocation());

            // Milwaukee is in Wisconsin: registered again.
            gps.Fix(43.0389, -87.9065);
            // Checking the token again after the move to another state makes a new registration.
            await Cloud.CheckPushToken(token, PushPlatform.fcm);
            Assert.Equal("43.0389,-87.9065", await RegisteredLocation());

            // Fond du Lac is in Wisconsin too: no new registration.
            gps.Fix(43.7730, -88.4470);
            await Cloud.CheckPushToken(token, PushPlatform.fcm);
            Assert.Equal("43.0389,-87.9065", await RegisteredLocation());
        }
    }
}
