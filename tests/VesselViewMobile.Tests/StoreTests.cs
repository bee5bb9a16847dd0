/*
 * Exercises the local store through the helper and factory resolved from the dependency service.
 * It covers the start-up migration sequence run on fresh app folders, the one-time seeding of
 * checklists and maintenance items, and the save, find, list, soft-delete and remove lifecycle of
 * each record kind the factory makes. It also covers how a profile's deletion spreads to what it
 * owns and how a repeated fault is counted. Migration tests change VVM_DATA_DIR and restore it
 * afterwards. Other tests keep their data apart with a fresh random user id, because they share
 * one store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Dealer;
using GenericDataAccess.Faults;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using RealmDAL;
using RealmDAL.Models;
using RealmDAL.Models.Checklist;
using RealmDAL.Models.ConnectedModules;
using RealmDAL.Models.Profile;
using RealmDAL.Repository;
using Realms;
using Xamarin.Forms;
using Xunit;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so the environment variable and
    /// culture changes made here and in SharedDataTests never overlap with another test of the
    /// collection.
    /// </summary>
    [Collection("App")]
    public class StoreTests
    {
        /// <summary>
        /// Resolved on every access rather than held, so each call goes to whatever implementation
        /// the dependency service holds at that moment.
        /// </summary>
        IRepositoryHelper Helper => DependencyService.Get<IRepositoryHelper>();
        IDataObjectFactory Factory => DependencyService.Get<IDataObjectFactory>();
        /// <summary>
        /// UTC ticks, in 100-nanosecond units since 0001-01-01, passed as the long timestamp
        /// argument of the factory methods.
        /// </summary>
        static long Now => DateTime.UtcNow.Ticks;
        /// <summary>
        /// Guid "N" format gives 32 hex digits with no hyphens, so each call yields a user id no
        /// other test shares.
        /// </summary>
        static string NewUser() => "user-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// The store calls of App's static constructor, in its order, with its error handling.
        /// </summary>
        void RunStartSequence()
        {
            // An exception from any step skips all later steps, including ForceMigration and
            // Compact, and lands in the catch below.
            try
            {
                // Comes before any GetProperty call below, so the flag checks read whatever this
                // step leaves in the properties store.
                Helper.CopyOldEncryptedPropertiesRealm();
                // Three paths. With MigratedToNewEncrypted set, old stores are only deleted. With
                // neither flag set, the oldest unencrypted stores are migrated and copied. With
                // only MigratedToEncrypted set, the older encrypted stores are migrated and
                // copied. A fresh folder with old files takes the second path, and the first test
                // then sees MigratedToNewEncrypted equal "true".
                if (string.IsNullOrEmpty(Helper.GetProperty("MigratedToNewEncrypted")))
                {
                    if (string.IsNullOrEmpty(Helper.GetProperty("MigratedToEncrypted")))
                    {
                        Helper.ForceOldMigration();
                        Helper.CopyToEncryptedRealms();
                    }
                    else
                    {
                        Helper.ForceOldEncryptedMigration();
                        Helper.CopyToNewEncryptedRealms();
                    }
                }
                else
                {
                    Helper.DeleteOldRealms();
                    Helper.DeleteOldEncryptedRealms();
                }
                // Clears an earlier run's error before the remaining steps, so after a successful
                // run both error properties read back as null, as the tests assert.
                Helper.RemoveProperty("RealmMigrationError");
                Helper.RemoveProperty("RealmMigrationErrorMessage");
                // Runs on every path, after either the copy or the delete branch.
                Helper.ForceMigration();
                Helper.Compact();
            }
            catch (Exception e)
            {
                // The error is recorded as properties instead of being rethrown, so the caller
                // continues and can read the flag and message later.
                Helper.SetProperty("RealmMigrationError", "true");
                Helper.SetProperty("RealmMigrationErrorMessage", e.Message.ToString());
            }
        }

        /// <summary>
        /// Runs the test on a phone whose app folder is new, as on a first install.
        /// </summary>
        static void InNewAppFolder(Action test)
        {
            // A unique subfolder, so no store file from an earlier test or run exists in it.
            var folder = Path.Combine(FormsFixture.DataFolder, "install-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Holds for the duration of test only; the finally block resets it even when test
            // throws.
            Environment.SetEnvironmentVariable("VVM_DATA_DIR", folder);
            try
            {
                // Properties are cached for the life of the process: forget the flag an earlier
                // start in this process cached, and the store that forgetting it opened.
                DependencyService.Get<IRepositoryHelper>().RemoveProperty("MigratedToNewEncrypted");
                Realm.DeleteRealm(RealmFactory.GetConfiguration(typeof(RealmProperty)));
                test();
            }
            finally
            {
                // Resets to the shared fixture folder rather than to whatever value was set before
                // the call.
                Environment.SetEnvironmentVariable("VVM_DATA_DIR", FormsFixture.DataFolder);
            }
        }

        /// <summary>
        /// Opens its own instance for the given configuration, writes the record in one transaction
        /// and disposes the instance, so each call is independent of the helper's instances.
        /// </summary>
        static void AddToStore(RealmConfiguration config, RealmObject record)
        {
            using (var realm = Realm.GetInstance(config))
            {
                realm.Write(() => realm.Add(record));
            }
        }

        [Fact]
        public void StartSequenceMovesTheOldStoresIntoTheEncryptedOneAndKeepsProperties()
        {
            InNewAppFolder(() =>
            {
                // The old unencrypted profile store and the old encrypted properties store, both
                // created fresh inside the new folder.
                var oldProfiles = RealmFactory.GetOldConfiguration(typeof(RealmBoatProfile));
                var oldProperties = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmProperty));
                AddToStore(oldProfiles, new RealmBoatProfile { Id = "old-boat", BoatName = "Old Boat", UserId = "" });
                AddToStore(oldProperties, new RealmProperty { Key = "SelectedUnit", Value = "FahrenheitPSIGallons" });

                // Neither migration flag is set in the new folder, so this run takes the
                // ForceOldMigration and CopyToEncryptedRealms branch.
                RunStartSequence();

                Assert.Null(Helper.GetProperty("RealmMigrationError"));
                Assert.Equal("true", Helper.GetProperty("MigratedToNewEncrypted"));
                Assert.Equal("FahrenheitPSIGallons", Helper.GetProperty("SelectedUnit"));
                Assert.Equal("Old Boat", Helper.GetByKey<IBoatProfile>("old-boat").BoatName);
                // Once their contents are moved, the old store files no longer exist.
                Assert.False(File.Exists(oldProfiles.DatabasePath));
                Assert.False(File.Exists(oldProperties.DatabasePath));

                // The next start only clears what is old; properties set and removed in between
                // are found by a new instance on the same file.
                Helper.SetProperty("SeaState", "1");
                Helper.SetMultipleProperties(new Dictionary<string, string> { { "VesselId", "v-7" }, { "SeaState", "2" } });
                Helper.RemoveProperty("SelectedUnit");
                // MigratedToNewEncrypted is now "true", so this run takes the branch that only
                // deletes old stores; the profile must survive it.
                RunStartSequence();

                Assert.Null(Helper.GetProperty("RealmMigrationError"));
                Assert.Equal("Old Boat", Helper.GetByKey<IBoatProfile>("old-boat").BoatName);
                // Reads the properties file through a separate Realm instance rather than through
                // the helper, so the asserted values come from the file itself.
                using (var realm = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
                {
                    Assert.Equal("2", realm.Find<RealmProperty>("SeaState").Value);
                    Assert.Equal("v-7", realm.Find<RealmProperty>("VesselId").Value);
                    Assert.Null(realm.Find<RealmProperty>("SelectedUnit"));
                }
            });
        }

        [Fact]
        public void StartSequenceStoresTheErrorWhenAnOldStoreCannotBeRead()
        {
            InNewAppFolder(() =>
            {
                var oldProfiles = RealmFactory.GetOldConfiguration(typeof(RealmBoatProfile));
                // Plain text at the old profile store's path gives the start sequence a file it
                // cannot open as a store.
                File.WriteAllText(oldProfiles.DatabasePath, "not a store");

                // The failure is caught inside RunStartSequence, so the test goes on to read the
                // recorded error.
                RunStartSequence();

                Assert.Equal("true", Helper.GetProperty("RealmMigrationError"));
                Assert.False(string.IsNullOrEmpty(Helper.GetProperty("RealmMigrationErrorMessage")));
                // The failed run leaves MigratedToNewEncrypted unset, so the next start would try
                // the copy again.
                Assert.Null(Helper.GetProperty("MigratedToNewEncrypted"));
            });
        }

        /// <summary>
        /// A fault as an older version saved it, in its own store.
        /// </summary>
        public class RealmSavedFault : RealmObject
        {
            /// <summary>
            /// Each old record has its own Id; the migration keeps one record per profile, fault
            /// key and engine, and the test shows which Id survives.
            /// </summary>
            [PrimaryKey]
            public string Id { get; set; }
            public string UserId { get; set; }
            public string ProfileId { get; set; }
            public string FaultKey { get; set; }
            public int EngineId { get; set; }
            public bool IsUniversalFault { get; set; }
            public string SoftwareVersion { get; set; }
            public string ActionTextNumber { get; set; }
            public string ShortTextNumber { get; set; }
            public string LongTextNumber { get; set; }
            public string FailureTypeNumber { get; set; }
            public DateTimeOffset TimeStamp { get; set; }
            public bool IsDeleted { get; set; }
        }

        /// <summary>
        /// Two old records share a profile, fault key "2101-3" and engine 2, and a third is marked
        /// deleted. After migration the pair becomes one fault. It keeps Id "a2" from the earlier
        /// record, has a count of 2 for the two records, and takes the later timestamp, which
        /// belongs to a1. The deleted record is not carried over at all.
        /// </summary>
        [Fact]
        public void StartSequenceCarriesFaultsSavedByAnOldVersionIntoTheFaultStore()
        {
            InNewAppFolder(() =>
            {
                var profileId = Guid.NewGuid().ToString();
                var seen = new DateTimeOffset(2023, 7, 4, 12, 0, 0, TimeSpan.Zero);
                // Built directly with a fixed file name and schema version rather than through
                // RealmFactory, so the start sequence must find this store by that name.
                var oldFaults = new RealmConfiguration("savedfault.realm") { SchemaVersion = 21 };
                AddToStore(oldFaults, new RealmSavedFault { Id = "a1", ProfileId = profileId, FaultKey = "2101-3", EngineId = 2, IsUniversalFault = true,
                    ActionTextNumber = "4", ShortTextNumber = "5", LongTextNumber = "6", FailureTypeNumber = "3", SoftwareVersion = "8.1", TimeStamp = seen.AddDays(1) });
                AddToStore(oldFaults, new RealmSavedFault { Id = "a2", ProfileId = profileId, FaultKey = "2101-3", EngineId = 2, IsUniversalFault = true,
                    ActionTextNumber = "4", ShortTextNumber = "5", LongTextNumber = "6", FailureTypeNumber = "3", SoftwareVersion = "8.1", TimeStamp = seen });
                AddToStore(oldFaults, new RealmSavedFault { Id = "b1", ProfileId = profileId, FaultKey = "77-Legacy", EngineId = 1, TimeStamp = seen, IsDeleted = true });

                RunStartSequence();

                Assert.Null(Helper.GetProperty("RealmMigrationError"));
                // The last argument true includes deleted faults, so null means the deleted old
                // record was not migrated at all rather than migrated as deleted.
                Assert.Null(Helper.GetFault(profileId, "77-Legacy", 1, true));
                var fault = Helper.GetFault(profileId, "2101-3", 2);
                Assert.Equal("a2", fault.Id);
                Assert.Equal(2, fault.FaultCount);
                Assert.Equal(seen.AddDays(1), fault.TimeStamp);
                // FaultId 2101 matches the number before the hyphen in the key "2101-3".
                Assert.Equal(2101, fault.FaultId);
                // The text numbers "4", "5" and "6" come back as the integer ids 4, 5 and 6.
                Assert.Equal((4, 5, 6), (fault.ActionId, fault.ShortId, fault.LongId));
                var baseFault = Newtonsoft.Json.Linq.JObject.Parse(fault.BaseFaultJSON);
                Assert.Equal(2101, (int)baseFault["FaultId"]);
                Assert.Equal(3, (int)baseFault["FailureTypeId"]);
                // Position in the JSON equals the old record's EngineId of 2.
                Assert.Equal(2, (int)baseFault["Position"]);
                Assert.False(File.Exists(oldFaults.DatabasePath));
            });
        }

        [Fact]
        public void InitialDataIsSeededOnceNotTwice()
        {
            // Each seeding call is made twice; the assertions show that the second call adds
            // nothing.
            var initialData = DependencyService.Get<IInitialData>();
            var user = NewUser();

            initialData.CreateInitialCheckListData(user);
            initialData.CreateInitialCheckListData(user);
            initialData.CreateInitialMaintenanceData();
            initialData.CreateInitialMaintenanceData();

            // Keeps only this user's lists, since the store is shared with every other test in the
            // process.
            var lists = Helper.GetAllFromRepository<IMasterChecklist>(user).Where(l => l.UserId == user).ToList();
            // Exactly four names, each once, so the second seeding call made no duplicate lists.
            Assert.Equal(new[] { "Aquatic Invasive Species Prevention", "Equipment", "Pre-Departure", "Winterizing" }, lists.Select(l => l.Name).OrderBy(n => n));
            Assert.Equal(12, lists.Single(l => l.Name == "Pre-Departure").MasterListItems.Count);
            Assert.Equal(5, lists.Single(l => l.Name == "Aquatic Invasive Species Prevention").MasterListItems.Count);
            // Twelve items with priorities 0 to 11, each once.
            Assert.Equal(Enumerable.Range(0, 12), lists.Single(l => l.Name == "Pre-Departure").MasterListItems.Select(i => i.Priority).OrderBy(p => p));

            // Maintenance seeding takes no user, so these eight items are shared across all tests;
            // distinct short names show that no call added duplicates.
            var items = Helper.GetAllFromRepository<IMaintenanceItem>();
            Assert.Equal(8, items.Count);
            Assert.Equal(8, items.Select(i => i.ShortName).Distinct().Count());
        }

        [Fact]
        public void InitialChecklistsComeBackWhenAllTheUsersListsWereDeleted()
        {
            var initialData = DependencyService.Get<IInitialData>();
            var user = NewUser();
            initialData.CreateInitialCheckListData(user);
            // Soft-deletes all four seeded lists; they stay in the store flagged as deleted.
            foreach (var list in Helper.GetAllFromRepository<IMasterChecklist>(user).Where(l => l.UserId == user))
            {
                list.SetIsDeleted(true);
            }

            initialData.CreateInitialCheckListData(user);

            // Reseeding runs because no live list remains: four live lists, and eight in all once
            // deleted ones are included (four old plus four new).
            Assert.Equal(4, Helper.GetAllFromRepository<IMasterChecklist>(user).Count(l => l.UserId == user));
            Assert.Equal(8, Helper.GetAllFromRepository<IMasterChecklist>(user, true).Count(l => l.UserId == user));
        }

        /// <summary>
        /// Saves a record, finds it by its key, sees it listed, soft-deletes it (listed only with
        /// deleted records) and removes it.
        /// </summary>
        static void AssertLifecycle<T>(T record, Func<T, string> idOf, Func<string, T> findByKey, Func<bool, IEnumerable<T>> list)
            where T : class, IDataObject, IUntrackedSyncable
        {
            // The id is read only after Save and must be non-empty, so each record kind has its
            // key by then.
            record.Save();
            var id = idOf(record);
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(id, idOf(findByKey(id)));
            Assert.Contains(list(false), r => idOf(r) == id);

            record.SetIsDeleted(true);
            // After the soft delete a lookup may return nothing or the record flagged deleted;
            // both pass, since a null result falls back to true.
            Assert.True(findByKey(id)?.IsDeleted ?? true);
            Assert.DoesNotContain(list(false), r => idOf(r) == id);
            Assert.Contains(list(true), r => idOf(r) == id && r.IsDeleted);

            // Remove deletes the record outright, so it is absent even from the list that includes
            // deleted records.
            record.Remove();
            Assert.DoesNotContain(list(true), r => idOf(r) == id);
        }

        [Fact]
        public void EachRecordKindOfTheFactoryIsSavedFoundListedDeletedAndRemoved()
        {
            var user = NewUser();
            var profile = Factory.CreateBoatProfile("AA:BB", 2, "Lifecycle Boat", user, Now);
            AssertLifecycle(profile, p => p.Id, k => Helper.GetByKey<IBoatProfile>(k),
                all => Helper.GetAllFromRepository<IBoatProfile>(user, all));

            // Saved first, because the engine, log, fuel, fault and checklist records below refer
            // to its Id.
            var boat = Factory.CreateBoatProfile("AA:CC", 1, "Owner Boat", user, Now);
            boat.Save();
            AssertLifecycle(Factory.CreateEngineInfo(boat.Id, 1, user, Now), e => e.Id, k => boat.GetEngineInfo(1),
                all => Helper.GetAllFromRepository<IEngineInfo>(user, all));
            AssertLifecycle(Factory.CreateMaintenanceLogEntry(DateTime.Now, "oil", 120, 1, boat.Id, user, Now), m => m.Id,
                k => Helper.GetByKey<IMaintenanceLogEntry>(k), all => Helper.GetMaintenanceForEngine(boat.Id, 1, all));
            // Runs have no key lookup here, so the find scans the user's runs for the Id.
            AssertLifecycle(Factory.CreatePerformanceRunFromCloud(Guid.NewGuid().ToString(), boat, DateTimeOffset.Now, 20, 4520, "calm", Now, user),
                r => r.Id, k => Helper.GetAllFromRepository<IPerformanceRun>(user).FirstOrDefault(r => r.Id == k),
                all => Helper.GetAllFromRepository<IPerformanceRun>(user, all));
            AssertLifecycle(Factory.CreatePreferredDealer(Guid.NewGuid().ToString(), "Dealer", "1 Dock St", "Lake City", "MN", "55041", "US",
                    "555-0100", "http://dealer", 44.4, -92.2, Now, user),
                d => d.Id, k => Helper.GetByKey<IPreferredDealer>(k), all => Helper.GetAllFromRepository<IPreferredDealer>(user, all));
            // Found by profile, fault key and engine 2 with deleted records included, so the
            // lookup still returns it after the soft delete.
            AssertLifecycle(Factory.CreateRealmFault("{}", boat.Id, "2101-3", 2101, true, "1.0", 3, 4, 5, 6, 2, "failure", "type", "action",
                    "short", "long", 7, true, DateTimeOffset.Now, Now),
                f => f.Id, k => Helper.GetFault(boat.Id, "2101-3", 2, true),
                all => Helper.GetAllFromRepository<IRealmFault>().Where(f => f.ProfileId == boat.Id && (all || !f.IsDeleted)));

            AssertLifecycle(Factory.CreateGeoMoment(user, Now), m => m.Id, k => Helper.GetAllFromRepository<IMoment>(user).FirstOrDefault(m => m.Id == k),
                all => Helper.GetAllFromRepository<IMoment>(user, all));
            AssertLifecycle(Factory.CreateFishMoment("Walleye", 21.5f, user, Now), m => m.Id,
                k => Helper.GetAllFromRepository<IFishMoment>(user).FirstOrDefault(m => m.Id == k), all => Helper.GetAllFromRepository<IFishMoment>(user, all));
            AssertLifecycle(Factory.CreateHazardMoment("Rocks", HazardType.Miscellaneous, user, Now), m => m.Id,
                k => Helper.GetAllFromRepository<IHazardMoment>(user).FirstOrDefault(m => m.Id == k), all => Helper.GetAllFromRepository<IHazardMoment>(user, all));
            AssertLifecycle(Factory.CreatePhotoMoment("sunset", user, Now), m => m.Id,
                k => Helper.GetAllFromRepository<IPhotoMoment>(user).FirstOrDefault(m => m.Id == k), all => Helper.GetAllFromRepository<IPhotoMoment>(user, all));
            AssertLifecycle(Factory.CreateSpeedMoment(DateTime.Now, "top", 44.1, -92.1, "52.3", "5400", user, Now), m => m.Id,
                k => Helper.GetAllFromRepository<ISpeedMoment>(user).FirstOrDefault(m => m.Id == k), all => Helper.GetAllFromRepository<ISpeedMoment>(user, all));
            AssertLifecycle(Factory.CreateFuelMoment(DateTime.Now, "fill", 44.1, -92.1, boat.Id, 40, 60, user, Now), m => m.Id,
                k => Helper.GetAllFromRepository<IFuelMoment>(user).FirstOrDefault(m => m.Id == k), all => Helper.GetAllFromRepository<IFuelMoment>(user, all));

            var masterName = "List " + user;
            var master = Factory.CreateMasterChecklist(user, Now, masterName);
            // After the soft delete the lookup by name can come back empty, so it falls back to an
            // Id search that includes deleted lists.
            AssertLifecycle(master, l => l.Id, k => Helper.GetChecklistByName(masterName) ?? Helper.GetAllFromRepository<IMasterChecklist>(user, true).FirstOrDefault(l => l.Id == k),
                all => Helper.GetAllFromRepository<IMasterChecklist>(user, all));
            // A fresh master replaces the removed one, and it is saved so that its items and day
            // lists have a stored owner.
            master = Factory.CreateMasterChecklist(user, Now, masterName);
            master.Save();
            var item = Factory.CreateMasterChecklistItem(user, Now, "Fuel", 0, master);
            // The list that includes deleted items reads the item store directly by master id; the
            // live list goes through the master found by name.
            AssertLifecycle(item, i => i.Id, k => master.MasterListItems.FirstOrDefault(i => i.Id == k),
                all => all ? new RealmRepository<RealmMasterChecklistItem>().FindBy(i => i.MasterChecklistId == master.Id).ToList<IMasterChecklistItem>()
                    : Helper.GetChecklistByName(masterName).MasterListItems);
            var day = Factory.CreateDayChecklist(DateTimeOffset.Now, user, Now, master);
            AssertLifecycle(day, d => d.Id, k => master.DayChecklists.FirstOrDefault(d => d.Id == k),
                all => Helper.GetAllFromRepository<IDayChecklist>(user, all));
            // A new saved day and a new saved item are needed because a day item is built from
            // both.
            day = Factory.CreateDayChecklist(DateTimeOffset.Now, user, Now, master);
            day.Save();
            item = Factory.CreateMasterChecklistItem(user, Now, "Oil", 1, master);
            item.Save();
            AssertLifecycle(Factory.CreateDayChecklistItem(Now, day, item), i => i.Id, k => day.GetItems().FirstOrDefault(i => i.Id == k),
                all => day.GetItems().Where(i => all || !i.IsDeleted));

            // Module records are kept with their profile, device records on their own.
            var module = Factory.CreateModuleData();
            // Attached to the boat, so the saved module is read back through boat.ModuleData
            // rather than by key.
            module.SetOwningProfile(boat.Id);
            module.WirelessModuleSerialNumber = "SN-1";
            module.Save();
            Assert.Equal("SN-1", boat.ModuleData.WirelessModuleSerialNumber);
            module.Remove();
            Assert.Null(boat.ModuleData);

            var device = Factory.CreateDeviceInfo("VVM_1234", "AA:DD", -79);
            device.Save();
            // The key is read from the concrete RealmDeviceInfo type, not through the factory's
            // interface.
            var deviceId = ((RealmDeviceInfo)device).Id;
            Assert.Equal("AA:DD", Helper.GetByKey<IDeviceInfo>(deviceId).Address);
            // The -79 passed at creation must give a Distance of 10, compared to six decimal
            // places.
            Assert.Equal(10, Helper.GetByKey<IDeviceInfo>(deviceId).Distance, 6);
            Assert.Contains(Helper.GetAllFromRepository<IDeviceInfo>(), d => d.Address == "AA:DD");
            device.Remove();
            Assert.Null(Helper.GetByKey<IDeviceInfo>(deviceId));
        }

        [Fact]
        public void DeletingAProfileDeletesWhatItOwnsAndRemovingItRemovesThem()
        {
            var user = NewUser();
            var boat = Factory.CreateBoatProfile("AA:EE", 1, "Owner", user, Now);
            boat.Save();
            var engine = Factory.CreateEngineInfo(boat.Id, 1, user, Now);
            engine.Save();
            var log = Factory.CreateMaintenanceLogEntry(DateTime.Now, "belt", 300, 1, boat.Id, user, Now);
            log.Save();
            var fuel = Factory.CreateFuelMoment(DateTime.Now, "fill", 0, 0, boat.Id, 10, 20, user, Now);
            fuel.Save();

            // The soft delete spreads: the engine is flagged deleted, and the log entry and fuel
            // moment drop out of the lists without deleted records.
            boat.SetIsDeleted(true);

            Assert.True(boat.GetEngineInfo(1).IsDeleted);
            Assert.Empty(Helper.GetMaintenanceForEngine(boat.Id, 1));
            Assert.DoesNotContain(Helper.GetAllFromRepository<IFuelMoment>(user), m => m.Id == fuel.Id);

            // Removal spreads too: engine, log entry and fuel moment are gone even from the lists
            // that include deleted records.
            boat.Remove();

            Assert.Null(Helper.GetByKey<IBoatProfile>(boat.Id));
            Assert.DoesNotContain(Helper.GetAllFromRepository<IEngineInfo>(user, true), e => e.Id == engine.Id);
            Assert.Empty(Helper.GetMaintenanceForEngine(boat.Id, 1, true));
            Assert.DoesNotContain(Helper.GetAllFromRepository<IFuelMoment>(user, true), m => m.Id == fuel.Id);
        }

        [Fact]
        public void AnEditedCopyOfAMomentReplacesTheStoredOne()
        {
            var user = NewUser();
            var fish = Factory.CreateFishMoment("Pike", 30f, user, Now);
            // Latitude is set only on the original, so the assertion on it below shows that the
            // edit keeps fields it does not pass.
            fish.Latitude = 44.5;
            fish.Save();

            var edited = Factory.CreateDuplicateMoment(fish, DateTimeOffset.Now, "bigger than it looks", null, "Pike", 32f, Now);
            edited.Save();

            // A single fish moment for this user with the original Id shows that the copy
            // overwrote the stored record instead of adding one.
            var stored = Helper.GetAllFromRepository<IFishMoment>(user).Single();
            Assert.Equal(fish.Id, stored.Id);
            Assert.Equal(32f, stored.FishSize);
            Assert.Equal("bigger than it looks", stored.Description);
            Assert.Equal(44.5, stored.Latitude);
        }

        [Fact]
        public void AFaultSeenAgainIsCountedOnceMoreAndComesBackIfCleared()
        {
            var boat = Factory.CreateBoatProfile("AA:FF", 1, "Faulty", NewUser(), Now);
            boat.Save();
            var first = DateTimeOffset.UtcNow.AddMinutes(-5);
            // A fault first seen five minutes earlier, saved once for engine 1.
            Factory.CreateRealmFault("{}", boat.Id, "77-Legacy", 77, false, "1.0", 0, 0, 0, 0, 1, "", "", "", "", "", 0, false, first, Now).Save();
            Helper.GetFault(boat.Id, "77-Legacy", 1).SetIsDeleted(true);
            // Without the include-deleted argument a soft-deleted fault is not found.
            Assert.Null(Helper.GetFault(boat.Id, "77-Legacy", 1));

            var again = DateTimeOffset.UtcNow;
            // Counting the deleted fault again also brings it back: the lookup below without the
            // flag finds it, its count goes from 1 to 2, and its timestamp becomes the new time.
            Helper.GetFault(boat.Id, "77-Legacy", 1, true).IncreaseCount(again);

            var fault = Helper.GetFault(boat.Id, "77-Legacy", 1);
            Assert.Equal(2, fault.FaultCount);
            Assert.Equal(again, fault.TimeStamp);
            // The changed fault is marked unsynced, and the boat still holds one fault, so no
            // second record was created.
            Assert.False(fault.IsSynced);
            Assert.Single(boat.Faults);
        }
    }
}
