/*
 * Each test round-trips a cloud record through the local store and checks that nothing changes. It
 * builds a cloud-side view model, creates the matching store object through the factory, copies
 * the cloud data in with SetDataFromCloud and saves it. It then reads the record back through the
 * repository helper and maps it to the cloud shape again. AssertSameFields compares every public
 * property by reflection and walks into lists and nested module data. Fresh Guid ids and a fresh
 * user id per test keep these records apart from others in the shared store, so lookups by user
 * can use Single.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.Moments;
using GenericDataAccess.Profile;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist;
using VesselViewMobile.Cloud.Models.V1.Models.Engine;
using VesselViewMobile.Cloud.Models.V1.Models.Faults;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;
using VesselViewMobile.Cloud.Models.V1.Models.Moment;
using VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun;
using VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer;
using VesselViewMobile.Cloud.V1.Mappers;
using Xamarin.Forms;
using Xunit;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// A cloud record is taken into the local store as sync takes it (made by the factory, filled
    /// from the cloud, saved), read back from the store and mapped to the cloud shape again.
    /// </summary>
    [Collection("App")]
    public class MapperTests
    {
        /// <summary>
        /// Resolved from DependencyService on every access rather than cached, so each use gets
        /// whatever implementation is registered at that moment.
        /// </summary>
        IRepositoryHelper Helper => DependencyService.Get<IRepositoryHelper>();
        IDataObjectFactory Factory => DependencyService.Get<IDataObjectFactory>();
        /// <summary>
        /// A fresh Guid string for every record and user, so records written by earlier tests or
        /// other cases never match this test's lookups.
        /// </summary>
        static string NewId() => Guid.NewGuid().ToString();
        /// <summary>
        /// One fixed value used as LastModifiedDate on every record, so expected and mapped models
        /// carry the same value and that field compares equal.
        /// </summary>
        const long Modified = 638500000000000000;
        /// <summary>
        /// A fixed timestamp with unspecified kind, shared by moments, the fault and the
        /// performance run so their time fields are known in advance.
        /// </summary>
        static readonly DateTime Seen = new DateTime(2024, 6, 1, 14, 30, 5);

        /// <summary>
        /// Every public property of the expected model has the same value in the actual one;
        /// lists item by item.
        /// </summary>
        static void AssertSameFields(object expected, object actual, string path = "")
        {
            // The actual object is read with the expected type's PropertyInfo, so it must be of
            // that type or derived from it, or GetValue throws.
            foreach (var property in expected.GetType().GetProperties())
            {
                var e = property.GetValue(expected);
                var a = property.GetValue(actual);
                var name = path + property.Name;
                // A list compares by count and then item by item, recursing with an indexed path.
                // For example, two maintenance items give "MaintenanceLogItems[0]." and
                // "MaintenanceLogItems[1].". Strings are not IList, so they fall through to the
                // Equals branch.
                if (e is IList list)
                {
                    var other = (IList)a;
                    Assert.True(list.Count == other.Count, name + ": expected " + list.Count + " items, got " + other.Count);
                    for (int i = 0; i < list.Count; i++)
                    {
                        AssertSameFields(list[i], other[i], name + "[" + i + "].");
                    }
                }
                else if (e is ModuleViewModel)
                {
                    AssertSameFields(e, a, name + ".");
                }
                else
                {
                    // The static object.Equals treats two nulls as equal and compares boxed values
                    // by value, so doubles such as 40.5 must match exactly.
                    Assert.True(Equals(e, a), name + ": expected " + e + ", got " + a);
                }
            }
        }

        /// <summary>
        /// A fully filled module view model that points at the given profile through
        /// RealmBoatProfileId. It is used on its own and nested inside a boat profile.
        /// </summary>
        static ModuleViewModel CloudModule(string profileId) => new ModuleViewModel
        {
            RealmId = NewId(), RealmBoatProfileId = profileId, WirelessModuleSerialNumber = "SN-42",
            WirelessModuleHardwareVersion = "HW2", MainAppVersion = "3.1.0", BootloaderVersion = "1.2",
            WirelessModuleSoftwareId = "SW-9", WirelessModuleCalibrationId = "CAL-3", RadioModel = "R1",
            RadioVersion = "5.0", LastModifiedDate = Modified
        };

        /// <summary>
        /// Creates and saves a boat so that later records can refer to its store Id and be looked
        /// up through it.
        /// </summary>
        IBoatProfile SavedBoat(string user, string name = "Mapped Boat")
        {
            var boat = Factory.CreateBoatProfile("AA:11", 2, name, user, Modified);
            boat.Save();
            return boat;
        }

        /// <summary>
        /// The module is saved on its own, carrying the boat's Id as RealmBoatProfileId, and is
        /// then reached through boat.ModuleData. That Id is the only link between the two that the
        /// test sets.
        /// </summary>
        [Fact]
        public void ModuleDataFromTheCloudIsStoredAndMappedBackUnchanged()
        {
            var boat = SavedBoat(NewId());
            var cloud = CloudModule(boat.Id);

            cloud.MapToRealm().Save();

            AssertSameFields(cloud, boat.ModuleData.MapToViewModel());
        }

        /// <summary>
        /// Each kind builds its own cloud model, stores it and reads it back into the object named
        /// mapped. All kinds end in the same field-by-field comparison.
        /// </summary>
        [Theory]
        [InlineData("BoatProfile")]
        [InlineData("Engine")]
        [InlineData("Fault")]
        [InlineData("Maintenance")]
        [InlineData("Checklist")]
        [InlineData("DayChecklist")]
        [InlineData("FishMoment")]
        [InlineData("GeoMoment")]
        [InlineData("HazardMoment")]
        [InlineData("PhotoMoment")]
        [InlineData("SpeedMoment")]
        [InlineData("FuelMoment")]
        [InlineData("PerformanceRun")]
        [InlineData("PreferredDealer")]
        public void ACloudRecordTakenIntoTheStoreMapsBackUnchanged(string kind)
        {
            // A fresh user id per run, so GetAllFromRepository(user).Single() finds only the
            // record this case saved.
            var user = NewId();
            object cloud, mapped;
            switch (kind)
            {
                // The store record is keyed by RealmId (id), while Id is a separate fresh value
                // that the expected BoatProfileData does not carry.
                case "BoatProfile":
                {
                    var id = NewId();
                    var vm = new BoatProfileViewModel
                    {
                        Id = NewId(), RealmId = id, ModuleAddress = "AA:22", ModuleData = CloudModule(id), HIN = "HIN123", BoatName = "From Cloud",
                        FuelOnBoard = 40.5, FuelRemaining = 30.25, FuelUsed = 10.25, FuelUsedResetPending = true, OfflineFuel = 2.5,
                        IsOfflineFuelAdded = true, AverageFuelFlow = 12.5, FuelTankCapacity = 200, NumberOfEngines = 2, ActiveSensors = "Rpm,Fuel",
                        BoatHouseBulletinData = "[]", BoatHouseBulletinTopSpeed = 52.3, BoatHouseBulletinTopSpeedRPM = 5400, IsSetupComplete = true,
                        LastModifiedDate = Modified
                    };
                    // The factory takes only the creation fields. SetDataFromCloud must then fill
                    // in every remaining cloud field, such as fuel, HIN and the bulletin data.
                    var profile = Factory.CreateBoatProfile(vm.ModuleAddress, vm.NumberOfEngines, vm.BoatName, user, vm.LastModifiedDate);
                    profile.SetDataFromCloud(user, vm);
                    profile.Save();
                    // The expected value is BoatProfileData built from the view model's fields,
                    // because that is the shape MapToBoatProfileData returns. IsDeleted keeps the
                    // view model's default.
                    cloud = new BoatProfileData
                    {
                        RealmId = vm.RealmId, ModuleId = vm.ModuleAddress, HIN = vm.HIN, ModuleData = vm.ModuleData, BoatName = vm.BoatName,
                        FuelOnBoard = vm.FuelOnBoard, FuelRemaining = vm.FuelRemaining, OfflineFuel = vm.OfflineFuel, FuelUsed = vm.FuelUsed,
                        FuelUsedResetPending = vm.FuelUsedResetPending, IsOfflineFuelAdded = vm.IsOfflineFuelAdded, AverageFuelFlow = vm.AverageFuelFlow,
                        FuelTankCapacity = vm.FuelTankCapacity, NumberOfEngines = vm.NumberOfEngines, ActiveSensors = vm.ActiveSensors,
                        BoatHouseBulletinData = vm.BoatHouseBulletinData, BoatHouseBulletinTopSpeed = vm.BoatHouseBulletinTopSpeed,
                        BoatHouseBulletinTopSpeedRPM = vm.BoatHouseBulletinTopSpeedRPM, IsSetupComplete = vm.IsSetupComplete,
                        IsDeleted = vm.IsDeleted, LastModifiedDate = vm.LastModifiedDate
                    };
                    // Looking up by the cloud RealmId only works if SetDataFromCloud made that
                    // value the store record's key.
                    mapped = Helper.GetByKey<IBoatProfile>(id).MapToBoatProfileData();
                    break;
                }
                case "Engine":
                {
                    // The engine belongs to a saved boat and is found through that boat by
                    // EngineId 2, not by key.
                    var boat = SavedBoat(user);
                    // ExtendedWarrantyEndDate is null, so the round trip must keep a null and not
                    // turn it into a default value.
                    var vm = new EngineViewModel
                    {
                        RealmId = NewId(), SoftwareId = "SW1", CalibrationId = "CAL1", SerialNumber = "1B234567", IsVerifiedSerialNumber = true,
                        Runtime = 123.5m, RealmBoatProfileId = boat.Id, EngineId = 2, LastModifiedDate = Modified, Description = "V8",
                        ModelNumber = "M-300", HorsePower = "300", Displacement = "6.2L", NumberOfCylinders = "8", GearRatio = "1.85",
                        YearBuilt = "2020", WarrantyStartDate = 637000000000000000, WarrantyEndDate = 638000000000000000,
                        ExtendedWarrantyEndDate = null, ExtendedWarrantyLevel = "Gold", RegistrationDealerNumber = "D-7",
                        RegistrationCountry = "US", MaintenanceItemsJSON = "[]"
                    };
                    var engine = Factory.CreateEngineInfo(vm.RealmBoatProfileId, vm.EngineId, user, vm.LastModifiedDate);
                    engine.SetDataFromCloud(user, vm);
                    engine.Save();
                    cloud = vm;
                    mapped = boat.GetEngineInfo(2).MapToViewModel();
                    break;
                }
                case "Fault":
                {
                    // Timestamp holds the UTC ticks of Seen. RealmBoatProfileId is a fresh id with
                    // no boat saved behind it.
                    var vm = new FaultViewModel
                    {
                        RealmId = NewId(), RealmBoatProfileId = NewId(), BaseFaultJSON = "{\"FaultId\":2101}", FaultKey = "2101-3", FaultId = 2101,
                        IsUniversalFault = true, SoftwareVersion = "8.1", FaultTypeId = 1, FailureTypeId = 3, ActionId = 4, ShortId = 5, LongId = 6,
                        EnginePosition = 2, Timestamp = new DateTimeOffset(Seen, TimeSpan.Zero).UtcTicks, IsDeleted = false, LastModifiedDate = Modified,
                        FaultCount = 3, FaultTypeText = "Engine", FailureTypeText = "Sensor", ActionText = "See dealer", ShortText = "Low oil",
                        LongText = "Oil pressure is low", IsTranslationComplete = true, IsBlocked = true, IsSilenced = true
                    };
                    // The factory is handed new DateTime(vm.Timestamp), which rebuilds a DateTime
                    // from those same ticks.
                    var fault = Factory.CreateRealmFault(vm.BaseFaultJSON, vm.RealmBoatProfileId, vm.FaultKey, vm.FaultId, vm.IsUniversalFault,
                        vm.SoftwareVersion, vm.FailureTypeId, vm.ActionId, vm.ShortId, vm.LongId, vm.EnginePosition, vm.FailureTypeText, vm.FaultTypeText,
                        vm.ActionText, vm.ShortText, vm.LongText, vm.FaultTypeId, vm.IsTranslationComplete, new DateTime(vm.Timestamp), vm.LastModifiedDate,
                        vm.RealmId);
                    fault.SetDataFromCloud(user, vm);
                    fault.Save();
                    cloud = vm;
                    // The fault is read back by boat profile id, fault key and engine position,
                    // here the fresh id, "2101-3" and 2.
                    mapped = Helper.GetFault(vm.RealmBoatProfileId, vm.FaultKey, vm.EnginePosition).MapToFaultViewModel();
                    break;
                }
                case "Maintenance":
                {
                    // The initial maintenance data is created before the log entry whose items
                    // name the types "Oil" and "Fuel Filter" is stored.
                    DependencyService.Get<IInitialData>().CreateInitialMaintenanceData();
                    var id = NewId();
                    var vm = new MaintenanceLogEntryViewModel
                    {
                        RealmId = id, RealmBoatProfileId = NewId(), DateOfService = new DateTime(2024, 5, 20, 9, 0, 0, DateTimeKind.Local),
                        HoursAtService = 150, Notes = "Spring service", EngineId = 1, ServicedBy = 1, DealerName = "Lake Marine",
                        LastModifiedDate = Modified,
                        MaintenanceLogItems = new List<MaintenanceLogItemViewModel>
                        {
                            new MaintenanceLogItemViewModel { RealmId = NewId(), MaintenanceLogEntryRealmId = id, MaintenanceItemType = "Oil", Replaced = true, LastModifiedDate = Modified },
                            new MaintenanceLogItemViewModel { RealmId = NewId(), MaintenanceLogEntryRealmId = id, MaintenanceItemType = "Fuel Filter", Inspected = true, LastModifiedDate = Modified }
                        }
                    };
                    // HoursAtService is cast to int for the factory. 150 loses nothing, so the
                    // value read back must still equal the view model's.
                    var log = Factory.CreateMaintenanceLogEntry(vm.DateOfService, vm.Notes, (int)vm.HoursAtService, vm.EngineId, vm.RealmBoatProfileId, user, vm.LastModifiedDate);
                    log.SetDataFromCloud(user, vm);
                    log.Save();
                    cloud = vm;
                    mapped = Helper.GetByKey<GenericDataAccess.Profile.Maintenance.IMaintenanceLogEntry>(id).MapToViewModel();
                    break;
                }
                case "Checklist":
                {
                    // The entry's RealmId is shared as the parent id of both items, which is how
                    // the items belong to this entry.
                    var id = NewId();
                    var vm = new ChecklistViewModel
                    {
                        RealmId = id, Name = "Trip " + user, LastModifiedDate = Modified,
                        ChecklistItems = new List<ChecklistItemViewModel>
                        {
                            new ChecklistItemViewModel { RealmId = NewId(), RealmChecklistId = id, Name = "Bait", Priority = 0, LastModifiedDate = Modified },
                            new ChecklistItemViewModel { RealmId = NewId(), RealmChecklistId = id, Name = "Rods", Priority = 1, LastModifiedDate = Modified }
                        }
                    };
                    // The list's name contains the user id, so GetChecklistByName finds this list
                    // and no other test's list.
                    var list = Factory.CreateMasterChecklist(user, vm.LastModifiedDate, vm.Name);
                    list.SetDataFromCloud(user, vm);
                    list.Save();
                    cloud = vm;
                    mapped = Helper.GetChecklistByName(vm.Name).MapToViewModel();
                    break;
                }
                case "DayChecklist":
                {
                    // A master list and one master item are saved first, so the day list and its
                    // item can refer to their store Ids.
                    var master = Factory.CreateMasterChecklist(user, Modified, "Day " + user);
                    master.Save();
                    var masterItem = Factory.CreateMasterChecklistItem(user, Modified, "Lights", 0, master);
                    masterItem.Save();
                    var id = NewId();
                    var vm = new DayChecklistViewModel
                    {
                        RealmId = id, RealmMasterChecklistId = master.Id, Name = master.Name, Date = new DateTime(2024, 6, 1), LastModifiedDate = Modified,
                        DayChecklistItems = new List<DayChecklistItemViewModel>
                        {
                            new DayChecklistItemViewModel { RealmId = NewId(), RealmDayChecklistId = id, RealmMasterListItemId = masterItem.Id, Checked = true, LastModifiedDate = Modified }
                        }
                    };
                    var day = Factory.CreateDayChecklist(vm.Date, user, vm.LastModifiedDate);
                    day.SetDataFromCloud(user, vm);
                    day.Save();
                    cloud = vm;
                    // Among the user's day lists, the one whose Id equals the cloud RealmId is the
                    // one read back.
                    mapped = Helper.GetAllFromRepository<GenericDataAccess.Checklist.IDayChecklist>(user).Single(d => d.Id == id).MapToViewModel();
                    break;
                }
                case "FishMoment":
                {
                    // The fish fields go into the factory, and FillMoment sets the fields shared
                    // by all moments.
                    var vm = new FishMomentViewModel { FishType = "Walleye", FishSize = 21.5f };
                    FillMoment(vm, MomentType.Fish);
                    var moment = Factory.CreateFishMoment(vm.FishType, vm.FishSize, user, vm.LastModifiedDate);
                    moment.SetDataFromCloud(user, vm);
                    moment.Save();
                    cloud = vm;
                    mapped = Helper.GetAllFromRepository<IFishMoment>(user).Single().MapToViewModel();
                    break;
                }
                case "GeoMoment":
                {
                    var vm = new GeoMomentViewModel();
                    FillMoment(vm, MomentType.Geo);
                    var moment = Factory.CreateGeoMoment(user, vm.LastModifiedDate);
                    moment.SetDataFromCloud(user, vm);
                    moment.Save();
                    cloud = vm;
                    // The geo moment has no fields of its own and is read back through the general
                    // IMoment repository for this user.
                    mapped = Helper.GetAllFromRepository<IMoment>(user).Single().MapToViewModel();
                    break;
                }
                case "HazardMoment":
                {
                    // The hazard icon is stored as an int in the view model but passed to the
                    // factory as a HazardType.
                    var vm = new HazardMomentViewModel { BuoyText = "Rocks", BuoyIcon = (int)HazardType.Miscellaneous };
                    FillMoment(vm, MomentType.Hazard);
                    var moment = Factory.CreateHazardMoment(vm.BuoyText, (HazardType)vm.BuoyIcon, user, vm.LastModifiedDate);
                    moment.SetDataFromCloud(user, vm);
                    moment.Save();
                    cloud = vm;
                    mapped = Helper.GetAllFromRepository<IHazardMoment>(user).Single().MapToViewModel();
                    break;
                }
                case "PhotoMoment":
                {
                    var vm = new PhotoMomentViewModel { Tags = "sunset,lake" };
                    FillMoment(vm, MomentType.Photo);
                    var moment = Factory.CreatePhotoMoment(vm.Tags, user, vm.LastModifiedDate);
                    moment.SetDataFromCloud(user, vm);
                    moment.Save();
                    cloud = vm;
                    mapped = Helper.GetAllFromRepository<IPhotoMoment>(user).Single().MapToViewModel();
                    break;
                }
                case "SpeedMoment":
                {
                    // Peak speed and RPM are strings in this model, so they compare as text.
                    var vm = new SpeedMomentViewModel { PeakSpeed = "52.3", RPMAtPeakSpeed = "5400" };
                    FillMoment(vm, MomentType.Speed);
                    var moment = Factory.CreateSpeedMoment(vm.TimeStamp, vm.Description, vm.Latitude, vm.Longitude, vm.PeakSpeed, vm.RPMAtPeakSpeed, user, vm.LastModifiedDate);
                    moment.SetDataFromCloud(user, vm);
                    moment.Save();
                    cloud = vm;
                    mapped = Helper.GetAllFromRepository<ISpeedMoment>(user).Single().MapToViewModel();
                    break;
                }
                case "FuelMoment":
                {
                    // RealmBoatProfileId and BoatProfileId are separate fresh ids, and both must
                    // survive the round trip.
                    var vm = new FuelMomentViewModel { StartingFuelLiters = 40, FuelAdjustmentLiters = 60.5, RealmBoatProfileId = NewId(), BoatProfileId = NewId() };
                    FillMoment(vm, MomentType.Fuel);
                    var moment = Factory.CreateFuelMoment(vm.TimeStamp, vm.Description, vm.Latitude, vm.Longitude, vm.RealmBoatProfileId,
                        vm.StartingFuelLiters, vm.FuelAdjustmentLiters, user, vm.LastModifiedDate);
                    moment.SetDataFromCloud(user, vm);
                    moment.Save();
                    cloud = vm;
                    mapped = Helper.GetAllFromRepository<IFuelMoment>(user).Single().MapToViewModel();
                    break;
                }
                case "PerformanceRun":
                {
                    // The boat name matches the view model's BoatName, because the run is made
                    // from this saved boat.
                    var boat = SavedBoat(user, "Fast Boat");
                    var vm = new PerformanceRunViewModel
                    {
                        UserId = user, BoatName = "Fast Boat", RealmId = NewId(), RealmBoatProfileId = boat.Id, Speed = 30, Time = 4520,
                        Notes = "calm water", Timestamp = Seen, LastModifiedDate = Modified
                    };
                    // Unlike the other cases, this factory takes the cloud RealmId directly along
                    // with the boat.
                    var run = Factory.CreatePerformanceRunFromCloud(vm.RealmId, boat, vm.Timestamp, vm.Speed, vm.Time, vm.Notes, vm.LastModifiedDate, user);
                    run.SetDataFromCloud(user, vm);
                    run.Save();
                    cloud = vm;
                    mapped = Helper.GetAllFromRepository<GenericDataAccess.Performance.IPerformanceRun>(user).Single().MapToViewModel();
                    break;
                }
                case "PreferredDealer":
                {
                    var id = NewId();
                    // RealmId and DealerId share one id, which is the key used to read the dealer
                    // back.
                    var vm = new PreferredDealerViewModel
                    {
                        RealmId = id, DealerId = id, Name = "Lake Marine", Address = "1 Dock St", City = "Lake City", Country = "US",
                        Latitude = 44.4497m, Longitude = -92.2688m, Phone = "555-0100", Postal = "55041", State = "MN", Url = "http://dealer",
                        ContactPermission = true, LastModifiedDate = Modified
                    };
                    var dealer = Factory.CreatePreferredDealer(vm.DealerId, vm.Name, vm.Address, vm.City, vm.State, vm.Postal, vm.Country,
                        vm.Phone, vm.Url, (double)vm.Latitude, (double)vm.Longitude, vm.LastModifiedDate, user);
                    // Here the record is saved before the cloud data is set, the reverse of the
                    // other cases. The read by key must still return every cloud field.
                    dealer.Save(true);
                    dealer.SetDataFromCloud(user, vm);
                    cloud = vm;
                    mapped = Helper.GetByKey<GenericDataAccess.Dealer.IPreferredDealer>(id).MapToViewModel();
                    break;
                }
                // Reached only by a kind that no case handles, so a new InlineData value fails
                // here until it gets a case.
                default:
                    throw new ArgumentOutOfRangeException(nameof(kind));
            }

            // Any property that differs fails with its full path and both values, for example
            // "Notes: expected ..., got ...".
            AssertSameFields(cloud, mapped);
        }

        /// <summary>
        /// Sets the fields common to every moment to fixed values. MomentType is stored as the
        /// enum's int, so each moment case names its own type.
        /// </summary>
        static void FillMoment(BaseMomentViewModel vm, MomentType type)
        {
            vm.RealmId = NewId();
            vm.ImagePath = "moment.jpg";
            vm.TimeStamp = Seen;
            vm.Latitude = 44.45;
            vm.Longitude = -92.27;
            vm.Description = "at the point";
            vm.MomentType = (int)type;
            vm.LastModifiedDate = Modified;
        }
    }
}
