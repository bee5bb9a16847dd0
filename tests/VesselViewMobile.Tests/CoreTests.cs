/*
 * Exercises the app's core services end to end, always fetching them through DependencyService as
 * the app does, in the shared "App" test collection. Helpers create a boat profile that becomes
 * current, connect it to the module at FormsFixture.ModuleAddress, and poll with a 30 second limit
 * until the data has arrived. Connect depends on EnginePage answering the engine service's setup
 * message. Disconnect waits until the link is down and then runs pending main-thread work. The
 * tests cover fault decoding, active, ignored and blocked faults, maintenance countdowns,
 * multi-page module texts, unit conversions, performance bands and their report, profiles,
 * settings and the serial number rule. Several tests set shared settings first, because the values
 * they assert depend on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.Profile;
using Newtonsoft.Json;
using RealmDAL;
using RealmDAL.Models.Profile.Maintenance;
using VesselViewMobile.Core.Behaviors;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Maintenance;
using VesselViewMobile.Core.Module;
using VesselViewMobile.Core.Performance;
using VesselViewMobile.Core.Performance.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Reports;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Core.Engine.Enums;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Features.Engine;
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The core's jobs, through the services the app looks up after Forms.Init.
    /// </summary>
    [Collection("App")]
    public class CoreTests
    {
        /// <summary>
        /// Each access looks the service up again, so tests always get whatever the fixture has
        /// registered.
        /// </summary>
        IProfileService Profiles => DependencyService.Get<IProfileService>();
        IUserSettings Settings => DependencyService.Get<IUserSettings>();
        IDataObjectFactory Factory => DependencyService.Get<IDataObjectFactory>();

        /// <summary>
        /// A new boat for a module (another, out of reach, unless named), made current as the app
        /// does after the first connection.
        /// </summary>
        IBoatProfile NewCurrentBoat(string name, int engines = 2, string module = null)
        {
            // Six random bytes from a new GUID, each written as two upper-case hex digits and
            // joined by colons (bytes 0x3F and 0xA0 give "3F:A0"). No module answers to this id,
            // so the boat is out of reach.
            module ??= string.Join(":", Guid.NewGuid().ToByteArray().Take(6).Select(b => b.ToString("X2")));
            // The current UTC time in ticks is passed as the last argument.
            var boat = Factory.CreateBoatProfile(module, engines, name, "", DateTime.UtcNow.Ticks);
            // Adding the profile also makes it current, as
            // ProfilesAreAddedListedMadeCurrentAndRemoved asserts.
            Profiles.AddNewProfile(boat);
            return boat;
        }

        /// <summary>
        /// Waits until what was posted to the main thread so far has run.
        /// </summary>
        static void DrainMainThread() => MainLooper.Invoke(() => { });

        /// <summary>
        /// A stored property, read on the main thread where the app writes it: the store's
        /// property cache is not safe to read from another thread during the write.
        /// </summary>
        static string StoredProperty(string key)
        {
            string value = null;
            // Invoke blocks until the lambda has run on the main thread, so the captured value is
            // set before it is returned.
            MainLooper.Invoke(() => value = DependencyService.Get<IRepositoryHelper>().GetProperty(key));
            return value;
        }

        static async Task Until(Func<bool> condition)
        {
            // The condition is checked before any delay, so a condition that is already true
            // returns at once. Otherwise it is polled every 50 ms until the deadline fails the
            // test.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "The module's data did not arrive in time.");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Stands for the engine page: once the engine service has set
        /// up the data channels, the page reports that it has set itself up, and the engine
        /// service then turns broadcasting and the fault service on.
        /// </summary>
        class EnginePage : IPageSetupCompleteResponder
        {
            /// <summary>
            /// A static reference keeps the page alive. MessagingCenter holds subscribers weakly,
            /// so a page held by nothing could be collected and would stop answering.
            /// </summary>
            static EnginePage _shown;

            /// <summary>
            /// Created only once, so repeated Connect calls do not add a second subscription, which
            /// would send the reply twice for each setup.
            /// </summary>
            public static void Show() => _shown ??= new EnginePage();

            EnginePage()
            {
                // The reply is posted to the main thread instead of being sent from inside the
                // handler, so the engine service receives it after its own send has returned.
                MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, (sender, state) =>
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<IPageSetupCompleteResponder>(this, PageSetupCompleteResponder.Message)));
            }
        }

        /// <summary>
        /// Scans and connects the module of the current boat as the app does once the user picks
        /// it; done when the module is stored as the last connection and has sent the engines' RPM
        /// and fuel flow.
        /// </summary>
        static async Task Connect(IBoatProfile boat)
        {
            // The page must be listening before the connection starts. Otherwise the setup message
            // is missed, and broadcasting and the fault service never start.
            EnginePage.Show();
            var ble = DependencyService.Get<IBLEService>();
            await ble.StartScanning();
            // Connecting is attempted only after a scan has seen the module.
            await Until(() => DependencyService.Get<IBLEDeviceService>().IsDeviceInRange(boat.ModuleId));
            // The connection is not awaited here. Its result is observed by polling the stored
            // last connection and engine 1's data.
            ble.ConnectToDevice(boat.ModuleId);
            try
            {
                // Both parts must hold. The stored id shows the connection was recorded, and the
                // property pattern requires engine 1 data with positive RPM and positive total
                // fuel flow.
                await Until(() => StoredProperty("LastConnection") == boat.ModuleId
                    && DependencyService.Get<IEngineService>().GetCurrentEngineData(1) is { RPM: > 0, FuelFlowTotal: > 0 });
            }
            catch
            {
                // A timed-out connect is torn down before the failure is rethrown, so the next
                // test in the collection does not start with a module still attached.
                await Disconnect();
                throw;
            }
        }

        static async Task Disconnect()
        {
            await DependencyService.Get<IBLEService>().Disconnect(false);
            await Until(() => !DependencyService.Get<IBLEService>().IsModuleConnected);
            // Handlers posted during the disconnect have run before the caller asserts anything.
            DrainMainThread();
        }

        static byte[] UniversalFaultBytes(Engine engine, ulong faultId, ulong failureType, ulong shortId, ulong longId, ulong actionId, ulong severity)
        {
            // Bit layout: severity in bits 0-2, action id in 3-11, long id in 12-22, short id in
            // 23-34, failure type in 35-41 and fault id from 42 up. Nothing is masked, so each
            // value must fit its width. Only 56 bits are sent, so the fault id must be below
            // 16384, and 4321 fits.
            ulong packed = severity | actionId << 3 | longId << 12 | shortId << 23 | failureType << 35 | faultId << 42;
            // Byte 0 holds the engine in the high nibble and the fault type in the low nibble.
            // Byte 1 is 1, where the legacy frame marks the fault active.
            var bytes = new List<byte> { (byte)((byte)engine << 4 | (byte)FaultType.Universal), 0x01 };
            // BitConverter writes the machine's byte order, which is low byte first on the usual
            // targets. The first seven bytes give a nine-byte frame.
            bytes.AddRange(BitConverter.GetBytes(packed).Take(7));
            return bytes.ToArray();
        }

        [Fact]
        public void FaultBytesAreDecodedIntoTheirFields()
        {
            NewCurrentBoat("Fault Finder");
            var faults = DependencyService.Get<IFaultService>();

            // Legacy: type 2 and engine 2 in byte 0, active in byte 1, fault id 1337 in bytes 2-3.
            var legacy = FaultFactory.GetFault(new byte[] { 0x22, 0x01, 0x39, 0x05 });
            Assert.IsType<LegacyFault>(legacy);
            Assert.Equal(Engine.Engine2, legacy.Position);
            Assert.True(legacy.IsActive);
            // 0x39 + 0x05 × 256 = 1337, so the id is read low byte first.
            Assert.Equal(1337, legacy.FaultId);

            // Engine 3 goes into the high nibble of byte 0. Every field must come back exactly as
            // it was packed.
            var universal = (UniversalFault)FaultFactory.GetFault(UniversalFaultBytes(Engine.Engine3, 4321, 42, 900, 1500, 200, 3));
            Assert.Equal((4321, 42, 900, 1500, 200, 3), (universal.FaultId, universal.FailureTypeId, universal.ShortId, universal.LongId, universal.ActionId, universal.FaultSeverity));

            // The legacy frame with one extra byte is rejected, and GetFault returns null instead
            // of a fault.
            Assert.Null(FaultFactory.GetFault(new byte[] { 0x22, 0x01, 0x39, 0x05, 0x00 }));

            var legacyFault = new Fault(legacy);
            var universalFault = new Fault(universal);
            // Legacy keys are the id followed by "-Legacy". Universal keys join the fault id and
            // the failure type. Engine2 becomes position 2.
            Assert.Equal(("1337-Legacy", 2, false), (legacyFault.FaultKey, legacyFault.EnginePosition, legacyFault.IsUniversalFault));
            Assert.Equal(("4321-42", 3, true), (universalFault.FaultKey, universalFault.EnginePosition, universalFault.IsUniversalFault));
            // Decoding and wrapping faults adds nothing to the fault service's active list.
            Assert.False(faults.HasActiveFaults);
        }

        [Fact]
        public async Task FaultsFromTheModuleAreKeptPerRunningEngine()
        {
            var faults = DependencyService.Get<IFaultService>();
            var alerts = new List<IFault>();
            // The handler may run off the test thread, so the list is only touched under its lock.
            MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, fault) => { lock (alerts) alerts.Add(fault); });
            try
            {
                // Engines 1 and 2 run; the module's active faults come once the fault service starts.
                // Each is listed before its alert goes out, so the wait is for both alerts.
                await Connect(NewCurrentBoat("Fault Line", 2, FormsFixture.ModuleAddress));
                await Until(() => { lock (alerts) return alerts.Count == 2; });
                Assert.Equal("4321-42", faults.GetActiveFaultsByEngineId(1).Single().FaultKey);
                var engine2 = faults.GetActiveFaultsByEngineId(2).Single();
                // Legacy faults are decoded against the engine's software id the module reported.
                Assert.Equal(("1337-Legacy", "8M0152347"), (engine2.FaultKey, engine2.SoftwareVersion));
                Assert.Empty(faults.GetActiveFaultsByEngineId(3));
                lock (alerts)
                    Assert.Equal(new[] { Engine.Engine1, Engine.Engine2 }, alerts.Select(a => a.Position).OrderBy(p => p));
                // Faults are stored on the profile from the main thread, so pending work is
                // drained before the stored count is read.
                DrainMainThread();
                Assert.Equal(2, Profiles.Current.Faults.Count());

                // Disconnecting clears the faults of every engine.
                await Disconnect();
                // After the link drops, no engine keeps an active fault.
                Assert.Empty(faults.GetActiveFaults());

                // Ignored: it comes back with an alert the main page keeps quiet. Blocked: it stays
                // off the list and raises no alert, although it could not be decoded (signed out).
                Assert.True(Profiles.AddIgnoredFault("4321-42", 1));
                Assert.True(Profiles.AddBlockedFault("1337-Legacy", 2));
                lock (alerts)
                    alerts.Clear();
                // The same boat, which is still current, is reconnected, so its ignored and
                // blocked lists apply.
                await Connect(Profiles.Current);
                await Until(() => { lock (alerts) return alerts.Count == 1; });
                Assert.Single(faults.GetActiveFaultsByEngineId(1));
                var alert = alerts.Single();
                Assert.Equal(Engine.Engine1, alert.Position);
                // The single alert is the ignored universal fault on engine 1. Looking up its key
                // confirms the ignore is still recorded.
                Assert.True(faults.CheckFaultIgnored(faults.GetFaultKey(alert), 1));
                Assert.Empty(faults.GetActiveFaultsByEngineId(2));

                // Engine 1 held the only listed fault, so clearing it empties the whole list.
                faults.ClearActiveFaultsByEngine(1);
                Assert.Empty(faults.GetActiveFaults());
            }
            finally
            {
                // Unsubscribing and disconnecting run even after a failed assert, so later tests
                // get no stray alerts and no open link.
                MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);
                await Disconnect();
            }
        }

        [Fact]
        public void IgnoredAndBlockedFaultsAreKeptPerProfileAndEngine()
        {
            var faults = DependencyService.Get<IFaultService>();
            var boat = NewCurrentBoat("Sea Breeze");
            // The key of this fault is "77-5", from fault id 77 and failure type 5.
            var fault = new Fault(FaultFactory.GetFault(UniversalFaultBytes(Engine.Engine1, 77, 5, 10, 20, 30, 1)));
            Profiles.AddFault(fault);
            // The fault is saved from the main thread, so it is stored before it can be ignored.
            DrainMainThread();

            Assert.True(Profiles.AddIgnoredFault(fault.FaultKey, 1));
            // Ignoring fails for engine 2, where the saved fault does not sit.
            Assert.False(Profiles.AddIgnoredFault(fault.FaultKey, 2));
            Assert.True(faults.CheckFaultIgnored(fault.FaultKey, 1));
            Assert.False(faults.CheckFaultIgnored(fault.FaultKey, 2));

            Assert.True(Profiles.AddBlockedFault(fault.FaultKey, 1));
            Assert.True(faults.CheckFaultBlocked(fault.FaultKey, 1));
            Assert.Single(Profiles.Current.BlockedFaults);

            // Clearing the saved faults keeps the blocked one.
            Profiles.ClearFaults();
            Assert.True(faults.CheckFaultBlocked(fault.FaultKey, 1));

            // Another boat has its own faults.
            NewCurrentBoat("Other Boat");
            // The second boat is now current, and lookups read only its lists.
            Assert.False(faults.CheckFaultIgnored(fault.FaultKey, 1));
            Assert.False(faults.CheckFaultBlocked(fault.FaultKey, 1));

            // Making the first boat current again brings back its ignore entry.
            Profiles.SetOfflineProfile(boat.Id);
            Assert.True(faults.CheckFaultIgnored(fault.FaultKey, 1));
            Profiles.RemoveIgnoredFault(fault.FaultKey, 1);
            Profiles.ClearBlockedFaults();
            Assert.False(faults.CheckFaultIgnored(fault.FaultKey, 1));
            Assert.False(faults.CheckFaultBlocked(fault.FaultKey, 1));
        }

        [Fact]
        public void MaintenanceCountsDownHoursAndDaysPerItem()
        {
            NewCurrentBoat("Service Due");
            // Creates the default maintenance items that the countdown reads.
            DependencyService.Get<IInitialData>().CreateInitialMaintenanceData();

            // Arguments are 40 engine hours on engine 1.
            var intervals = MaintenanceIntervalCalculator.GetAllMaintenanceIntervals(40, 1);
            var belt = intervals.Single(i => i.Item.ShortName == "Belt");
            // The belt's inspection interval is 100 hours and 365 days, and its replacement
            // interval is 300 hours and 1095 days, each counted from zero: 100 − 40 = 60 and 300 −
            // 40 = 260.
            Assert.Equal((60, 365, 260, 1095), (belt.InspectEngineHoursRemaining, belt.InspectCalendarDaysRemaining, belt.ReplaceEngineHoursRemaining, belt.ReplaceCalendarDaysRemaining));
            var oil = intervals.Single(i => i.Item.ShortName == "Oil");
            // An interval of -1 means the item is never inspected. The oil change is due every 100
            // hours, so 60 are left.
            Assert.Equal((-1, -1, 60), (oil.InspectEngineHoursRemaining, oil.InspectCalendarDaysRemaining, oil.ReplaceEngineHoursRemaining));

            Assert.False(MaintenanceIntervalCalculator.AreAnyItemsDue(40, 1));
            // At 100 hours the belt inspection and the oil change both have 0 hours left, which
            // counts as due.
            Assert.True(MaintenanceIntervalCalculator.AreAnyItemsDue(100, 1));
        }

        [Fact]
        public void LoggedServiceRestartsTheCountFromItsHoursAndDate()
        {
            var boat = NewCurrentBoat("Logged Boat");
            var factory = (RealmObjectFactory)Factory;
            // A service 65 days ago, at 100 engine hours, on engine 1 of this boat.
            var entry = factory.CreateMaintenanceLogEntry(DateTime.Today.AddDays(-65), "belt checked", 100, 1, boat.Id, "", DateTime.UtcNow.Ticks);
            entry.Save();
            factory.CreateItemLogEntry(entry, false, true, "Belt", "", DateTime.UtcNow.Ticks).Save();

            var belt = MaintenanceIntervalCalculator.GetAllMaintenanceIntervals(130, 1).Single(i => i.Item.ShortName == "Belt");
            var expectedDays = DateTime.Today.AddDays(-65).AddYears(1).Subtract(DateTime.Today).Days;
            // The count restarts from the log: 100 + 100 − 130 = 70 hours. The days run to one
            // year after the log date, about 300.
            Assert.Equal((70, expectedDays), (belt.InspectEngineHoursRemaining, belt.InspectCalendarDaysRemaining));

            // The other engine has no log, so its belt counts from zero hours.
            var otherEngine = MaintenanceIntervalCalculator.GetAllMaintenanceIntervals(130, 2).Single(i => i.Item.ShortName == "Belt");
            // With no log, 130 hours past the 100-hour interval reads as 0 remaining, not −30.
            Assert.Equal(0, otherEngine.InspectEngineHoursRemaining);

            // An item looked at every half year (interval 50), logged today, is due in half a year.
            var wax = new RealmMaintenanceItem { ShortName = "Hull Wax", LongName = "Hull Wax", InspectInterval = 50, ReplaceInterval = -1 };
            wax.Save();
            var waxed = factory.CreateMaintenanceLogEntry(DateTime.Today, "hull waxed", 130, 1, boat.Id, "", DateTime.UtcNow.Ticks);
            waxed.Save();
            // The extra item and its log are removed afterwards, so later tests see only the
            // default item list.
            try
            {
                factory.CreateItemLogEntry(waxed, false, true, "Hull Wax", "", DateTime.UtcNow.Ticks).Save();
                var due = MaintenanceIntervalCalculator.GetAllMaintenanceIntervals(130, 1).Single(i => i.Item.ShortName == "Hull Wax");
                Assert.Equal(182, due.InspectCalendarDaysRemaining);
            }
            finally
            {
                waxed.Remove();
                wax.Remove();
            }
        }

        [Fact]
        public void AModuleTextSentOnTwoPagesIsReadWhole()
        {
            // 18 bytes: the first page holds the page, the command, the length and 16 of them.
            var text = Encoding.UTF8.GetBytes("WM-SERIAL-20391-AB");
            // The first page is built as page 0, the command, the length 18, a zero byte, and then
            // the first 16 text bytes.
            var first = new byte[] { 0, (byte)ModuleCommands.GetWirelessModuleSerialNumber, (byte)text.Length, 0 }.Concat(text.Take(16)).ToArray();
            // The second page starts with page number 1 and carries the last 2 bytes.
            var second = new byte[] { 1 }.Concat(text.Skip(16)).ToArray();

            // "more" is returned while fewer bytes than the stated length have arrived.
            Assert.Equal("more", ModuleDataHelper.ProcessCommand(new BLECharacteristicData { Data = first }));
            Assert.Equal("WM-SERIAL-20391-AB", ModuleDataHelper.ProcessCommand(new BLECharacteristicData { Data = second }));
        }

        [Fact]
        public void AChangeOnACharacteristicNoPartOfTheAppListensToIsLetPass()
        {
            // Resolving these services creates them, so their subscriptions to characteristic
            // changes exist before the send.
            DependencyService.Get<IBLEService>();
            DependencyService.Get<IBLEMessageBroker>();
            var phone = DependencyService.Get<IBLEDeviceService>();
            // The device name, which no service of the app registers.
            var change = new BLECharacteristicData { UUID = "00002a00-0000-1000-8000-00805f9b34fb", Data = new byte[] { 0x56 } };

            // The message is sent as the device service would send it, and the services must pass
            // over an unknown UUID without throwing.
            Assert.Null(Record.Exception(() => MessagingCenter.Send(phone, BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED, change)));
        }

        [Fact]
        public void FuelIsShownInTheChosenUnitsAndEnteredBack()
        {
            Settings.VolumeUnitsSelection = VolumeUnits.GAL;
            // 37.85 L ÷ 3.785 L per gallon is 10.0. Display values are rounded to one decimal, as
            // 45.46 L showing as 45.5 confirms.
            Assert.Equal(10.0, FuelUnitConverters.ConvertLitersToDisplayDouble(37.85));
            Assert.Equal(37.854, FuelUnitConverters.ConvertDisplayDoubleToLiters(10), 3);
            Assert.Equal(("GAL", "gph"), (FuelUnitConverters.GetFuelUOM(), FuelUnitConverters.GetFuelFlowUOM()));

            Settings.VolumeUnitsSelection = VolumeUnits.ImpGal;
            // The imperial gallon is 4.546 L, so 45.46 L shows as 10.0.
            Assert.Equal(10.0, FuelUnitConverters.ConvertLitersToDisplayDouble(45.46));
            Assert.Equal(45.461, FuelUnitConverters.ConvertDisplayDoubleToLiters(10), 3);

            Settings.VolumeUnitsSelection = VolumeUnits.L;
            Assert.Equal(45.5, FuelUnitConverters.ConvertLitersToDisplayDouble(45.46));
            // In litres the conversion back is the identity.
            Assert.Equal(45.46, FuelUnitConverters.ConvertDisplayDoubleToLiters(45.46));

            Settings.FuelEconomyUnitsSelection = FuelEconomyUnits.Mpg;
            // 10 km/L × 2.352 = 23.5 US miles per gallon.
            Assert.Equal(23.5, FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(10));
            Settings.FuelEconomyUnitsSelection = FuelEconomyUnits.Lp100Km;
            // An inverse unit: 100 ÷ 8 km/L = 12.5 L per 100 km.
            Assert.Equal(12.5, FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(8));
            Assert.Equal("L/100km", FuelUnitConverters.GetFuelEconomyUOM());

            Settings.DistanceUnitsSelection = DistanceUnits.Miles;
            // The result is not rounded by the converter, so it is rounded here: 100 km × 0.621371
            // = 62.137 mi.
            Assert.Equal((62.137, "mi"), (Math.Round(FuelUnitConverters.ConvertDTEToDisplayUOM(100), 3), FuelUnitConverters.GetDistanceToEmptyUOM()));
            Settings.DistanceUnitsSelection = DistanceUnits.Nm;
            // 100 km ÷ 1.852 km per nautical mile = 53.996 nm.
            Assert.Equal((53.996, "nm"), (Math.Round(FuelUnitConverters.ConvertDTEToDisplayUOM(100), 3), FuelUnitConverters.GetDistanceToEmptyUOM()));
            Settings.DistanceUnitsSelection = DistanceUnits.Km;
            Assert.Equal((100.0, "km"), (FuelUnitConverters.ConvertDTEToDisplayUOM(100), FuelUnitConverters.GetDistanceToEmptyUOM()));
        }

        [Fact]
        public void NoEconomyReadsZeroInTheInverseUnits()
        {
            Settings.FuelEconomyUnitsSelection = FuelEconomyUnits.Lpnm;
            // A zero economy would divide by zero in an inverse unit, and it shows as 0 instead.
            Assert.Equal(0.0, FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(0));
        }

        [Fact]
        public async Task LiveRpmIsAveragedIntoItsBand()
        {
            var performance = DependencyService.Get<IPerformanceDataService>();
            await Connect(NewCurrentBoat("Rpm Runner", 2, FormsFixture.ModuleAddress));
            try
            {
                // Engine 1's RPM (2010) picks the band, the fuel flow of all engines is added up.
                // Readings taken before the fuel flow first came are reset.
                performance.ResetAverages();
                // Band 1 is the 2000 RPM band. More than one sample guarantees that readings were
                // taken after the reset.
                await Until(() => performance.GetPerformanceData()[1].GphAvgCount > 1);
                var bands = performance.GetPerformanceData();
                // Eleven bands from 1500 to 6500 RPM in steps of 500.
                Assert.Equal(Enumerable.Range(0, 11).Select(i => 1500.0 + 500 * i), bands.Select(b => b.Rpm));
                // The two engines' fuel flows, 10.5 and 10.0, add up to 20.5. The engine run time
                // is 12.25 hours, which the dashboard shows as "12.3".
                Assert.Equal((20.5, 12.25), (bands[1].GPH, bands[1].EngineRunTime));
                // Engine 1's 2010 RPM falls into the 2000 band only.
                Assert.Equal(1, bands.Count(b => b.GPH > 0));
                // Each sample is kept on the boat at once.
                Assert.Contains("\"GPH\":20.5", Profiles.Current.BoatHouseBulletinData);
            }
            finally
            {
                await Disconnect();
            }
        }

        [Fact]
        public async Task TheDashboardFollowsTheModuleAndKeepsACustomSensorPage()
        {
            await Touch.Shown();
            // In litres, the fuel flow is shown as the module sends it.
            Settings.VolumeUnitsSelection = VolumeUnits.L;
            await Connect(NewCurrentBoat("Dashboard", 2, FormsFixture.ModuleAddress));
            try
            {
                // The view model is built on the main thread, where the app builds it.
                var dashboard = await Device.InvokeOnMainThreadAsync(() => new EngineMainBaseViewModel());
                await Until(() => dashboard.Engine1.RPM == "2010" && dashboard.Engine2.RPM == "1990");
                Assert.Equal(("10.5", "10.0", "12.3"), (dashboard.Engine1.FuelFlow, dashboard.Engine2.FuelFlow, dashboard.Engine1.EngineHours));

                // The engine pages, then a new page of sensors, kept as it is left.
                var select = await Device.InvokeOnMainThreadAsync(() =>
                {
                    new EngineInfoCarouselPage();
                    return new EngineDataSelectionPage(-1);
                });
                var sensors = (EngineDataSelectionViewModel)select.BindingContext;
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    sensors.UserTitle = "Cruise";
                    // Speed is ticked on the new page, after the sensors the page starts with.
                    sensors.CheckTapCommand.Execute(sensors.Options.First(o => o.Sensor == OptionalSensors.Speed));
                    // Leaving the page is what saves it to the profile.
                    select.SendDisappearing();
                });
                // The profile's ActiveSensors is JSON, read on the main thread.
                var pages = JsonConvert.DeserializeObject<List<SensorPage>>(await Device.InvokeOnMainThreadAsync(() => Profiles.Current.ActiveSensors));
                // The first page is the default one titled with AppResources.Engine, and the new
                // page follows it.
                Assert.Equal(new[] { AppResources.Engine, "Cruise" }, pages.Select(p => p.Title));
                Assert.Equal(new[] { OptionalSensors.Rpm, OptionalSensors.CoolantTemperature, OptionalSensors.Battery, OptionalSensors.Speed }, pages[1].ActiveSensors);
            }
            finally
            {
                await Disconnect();
            }
        }

        [Fact]
        public async Task AConnectedBoatAveragesOntoItsOwnStoredBands()
        {
            var performance = DependencyService.Get<IPerformanceDataService>();
            var earlier = NewCurrentBoat("Earlier Runs", 1, FormsFixture.ModuleAddress);
            var run = Enumerable.Range(0, 11).Select(i => new PerformanceData(1500 + 500 * i, 0, 0, 0)).ToList();
            (run[1].GPH, run[1].GphAvgCount, run[1].MphAvgCount) = (100, 1000, 1000);
            earlier.SetBoatHouseBulletinData(JsonConvert.SerializeObject(run), 0, 0);
            // Live samples of about 20.5 pull the weighted mean down slightly. After three
            // samples, (1000 × 100 + 3 × 20.5) ÷ 1003 ≈ 99.76, so a value below 99.9 shows they
            // were added to the stored band.
            Assert.InRange(await AverageAt2000(earlier, 1000), 95, 99.9);
            // A boat with nothing stored starts from empty bands.
            Assert.InRange(await AverageAt2000(NewCurrentBoat("First Run", 1, FormsFixture.ModuleAddress), 0), 10, 20.5);

            // Connects the boat, waits for at least three samples beyond those stored, reads the
            // 2000 RPM band, and always disconnects.
            async Task<double> AverageAt2000(IBoatProfile boat, long stored)
            {
                await Connect(boat);
                try
                {
                    await Until(() => performance.GetPerformanceData()[1].GphAvgCount > stored + 2);
                    return performance.GetPerformanceData()[1].GPH;
                }
                finally
                {
                    await Disconnect();
                }
            }
        }

        [Fact]
        public async Task SavedAveragesAreReportedWhileNoModuleIsConnectedAndReset()
        {
            Settings.VolumeUnitsSelection = VolumeUnits.L;
            Settings.SpeedUnitsSelection = SpeedUnits.Kph;
            Settings.FuelEconomyUnitsSelection = FuelEconomyUnits.Kpl;
            var boat = NewCurrentBoat("Fast Lane");
            // The module this boat was last connected with, as BLEService stores it.
            DependencyService.Get<IRepositoryHelper>().SetProperty("LastConnection", boat.ModuleId);
            var performance = DependencyService.Get<IPerformanceDataService>();

            // Averages an earlier run saved on the boat come back while no module is connected.
            var run = Enumerable.Range(0, 11).Select(i => new PerformanceData(1500 + 500 * i, (1500 + 500 * i) / 200.0, (1500 + 500 * i) / 100.0, 1.5) { EngineRunTime = 12.25 }).ToList();
            // The two numbers reappear in the report as "64.5@5800".
            boat.SetBoatHouseBulletinData(JsonConvert.SerializeObject(run), 64.5, 5800);
            var stored = performance.GetPerformanceData();
            Assert.Equal(run.Select(b => b.GPH), stored.Select(b => b.GPH));

            var file = await DependencyService.Get<IReportService>().GenerateReport(stored);
            Assert.NotNull(file);
            // The report is written to the documents folder under a name that starts with the
            // boat's name.
            Assert.StartsWith(Path.Combine(DependencyService.Get<IMethods>().GetDocumentsPath(), "Fast Lane"), file);
            var text = PdfText.Of(file);
            Assert.Contains("BoatHouse Bulletin Chart Overview", text);
            Assert.Contains("Engine hours: 12.25", text);
            Assert.Contains("64.5@5800", text);
            Assert.Contains("6500 32.5 65.0 1.5", text);
            performance.OpenPdf(file);
            // The opened file is read from the intent wrapped in the last started intent's
            // ExtraIntent.
            var shown = (Android.Content.Intent)Android.Content.Context.StartedRecord.Last().Intent.Extras.Get(Android.Content.Intent.ExtraIntent);
            // The file name is escaped in the URI, so "Fast Lane" appears as "Fast%20Lane".
            Assert.EndsWith(Uri.EscapeDataString(Path.GetFileName(file)), shown.Data.ToString());

            performance.ResetAverages();
            // Resetting clears the stored bulletin data, every band's GPH and the top speed.
            Assert.True(string.IsNullOrEmpty(Profiles.Current.BoatHouseBulletinData));
            Assert.All(performance.GetPerformanceData(), b => Assert.Equal(0, b.GPH));
            Assert.Equal(0, performance.TopSpeed);
        }

        [Fact]
        public void ProfilesAreAddedListedMadeCurrentAndRemoved()
        {
            var first = NewCurrentBoat("First Mate", 1);
            Assert.Equal(first.Id, Profiles.Current.Id);
            // Engine info exists for position 4 even on a one-engine boat.
            Assert.NotNull(Profiles.Current.GetEngineInfo(4));
            Assert.True(Profiles.HasExistingDeviceProfile(first.ModuleId));

            var second = NewCurrentBoat("Second Wind");
            Assert.Equal(second.Id, Profiles.Current.Id);
            // The most recently added profile is listed first.
            Assert.Equal(second.Id, Profiles.GetProfiles().First().Id);

            // With no module connected the user picks a saved boat.
            Profiles.SetOfflineProfile(first.Id);
            Assert.Equal(first.Id, Profiles.Current.Id);
            Profiles.SetOfflineProfile("no such boat");
            // An unknown id leaves the current profile unchanged.
            Assert.Equal(first.Id, Profiles.Current.Id);

            Profiles.DeleteProfile(second);
            Assert.DoesNotContain(Profiles.GetProfiles(), p => p.Id == second.Id);

            Profiles.SetOfflineProfile(null);
            // Passing null leaves no current profile.
            Assert.Null(Profiles.Current);

            Profiles.RemoveAllProfiles();
            Assert.Empty(Profiles.GetProfiles());
        }

        [Fact]
        public void SettingsAreReadBackAfterARestart()
        {
            Settings.LanguageSelection = "de-DE";
            Settings.SpeedUnitsSelection = SpeedUnits.Knots;
            Settings.DistanceUnitsSelection = DistanceUnits.Nm;
            Settings.VolumeUnitsSelection = VolumeUnits.ImpGal;
            Settings.FuelEconomyUnitsSelection = FuelEconomyUnits.Lp100Km;
            Settings.UnitsOfMeasureSelection = UnitsOfMeasure.Metric;
            Settings.AutoSyncSelection = OnOffToggle.Off;

            // A new UserSettings reads every value back from the store.
            var restarted = new UserSettings();
            Assert.Equal("de-DE", restarted.LanguageSelection);
            // The culture is built from the stored language name.
            Assert.Equal("de-DE", restarted.CultureSelection.Name);
            Assert.Equal((SpeedUnits.Knots, DistanceUnits.Nm, VolumeUnits.ImpGal, FuelEconomyUnits.Lp100Km),
                (restarted.SpeedUnitsSelection, restarted.DistanceUnitsSelection, restarted.VolumeUnitsSelection, restarted.FuelEconomyUnitsSelection));
            Assert.True(restarted.IsMetric);
            Assert.False(restarted.IsAutoSyncEnabled);

            // Auto sync and English are restored for the tests that share this collection.
            Settings.AutoSyncSelection = OnOffToggle.On;
            Settings.LanguageSelection = "en-US";
        }

        [Fact]
        public void AStoredUnitTheAppDoesNotKnowReadsAsTheDefault()
        {
            var store = DependencyService.Get<IRepositoryHelper>();
            store.SetProperty("SpeedUnitsKey", "furlongs");
            store.SetProperty("VolumeUnitsKey", "barrels");
            // Stored text that matches no unit is read back as the default, Mph and GAL.
            var restarted = new UserSettings();
            Assert.Equal((SpeedUnits.Mph, VolumeUnits.GAL), (restarted.SpeedUnitsSelection, restarted.VolumeUnitsSelection));
        }

        [Fact]
        public void SerialNumberRuleMarksBadInput()
        {
            var rule = new SerialNumberBehavior();
            var entry = new Entry();
            entry.Behaviors.Add(rule);
            var reported = new List<bool>();
            // The rule reports each validation through MessagingCenter.
            MessagingCenter.Subscribe<SerialNumberBehavior, bool>(this, "ENGINE_SERIAL_VALIDATION", (s, ok) => reported.Add(ok));
            try
            {
                // Short input such as "0M" or "2" is accepted, so partly typed numbers are not
                // marked.
                entry.Text = "1a123456";
                Assert.True(rule.IsValid);
                entry.Text = "0M";
                Assert.True(rule.IsValid);
                entry.Text = "2";
                Assert.True(rule.IsValid);

                entry.Text = "1M12";
                Assert.False(rule.IsValid);
                // Invalid input turns the text red.
                Assert.Equal(Color.Red, entry.TextColor);
                entry.Text = "0L1234567";
                Assert.False(rule.IsValid);
                entry.Text = "3A";
                Assert.False(rule.IsValid);

                entry.Text = "";
                Assert.True(rule.IsValid);
                // Empty text is valid and sets the colour back to the default.
                Assert.Equal(Color.Default, entry.TextColor);
                // One report is sent for each text change, in order: three valid, three invalid,
                // then the empty one.
                Assert.Equal(new[] { true, true, true, false, false, false, true }, reported);
            }
            finally
            {
                // Unsubscribing runs even after a failed assert.
                MessagingCenter.Unsubscribe<SerialNumberBehavior, bool>(this, "ENGINE_SERIAL_VALIDATION");
            }
        }
    }
}
