/*
 * Builds cloud EngineViewModel records from stored engine information. MapEnginesToViewModel asks
 * the profile for engine slots 1 through 4 in turn and returns exactly four entries in that order,
 * regardless of NumberOfEngines. MapToViewModel converts a single engine. Both methods copy the
 * same field set but take the owning profile id from different places: the profile's Id in the
 * first, the engine's own ProfileId in the second. A field added to EngineViewModel must be added
 * to all five initializers to keep the two paths consistent.
 */
using System.Collections.Generic;
using System.Runtime;
using GenericDataAccess.Profile;
using RealmDAL.Models.Profile;
using VesselViewMobile.Cloud.Models.V1.Models.Engine;

namespace VesselViewMobile.Cloud.V1.Mappers
{
    public static class EngineInfoMapper
    {
        /// <summary>
        /// GetEngineInfo must return a non-null RealmEngineInfo for each of positions 1 to 4. Every
        /// field is read with no null check, and RealmId dereferences the result of an `as` cast. A
        /// boat with fewer engines still yields four view models, so the result length never
        /// reflects the engine count.
        /// </summary>
        public static List<EngineViewModel> MapEnginesToViewModel(this IBoatProfile profile)
        {
            var results = new List<EngineViewModel>();
            // Slot numbers start at 1. The four blocks below differ only in this position argument
            // and the variable they read from.
            var e1 = profile.GetEngineInfo(1);
            // RealmBoatProfileId is taken from the profile passed in, not from the engine record.
            // Runtime is explicitly converted to decimal, and every other value passes through
            // unchanged, including MaintenanceItemsJSON, which is copied as a raw string without
            // parsing.
            results.Add(new EngineViewModel
            {
                CalibrationId = e1.CalibrationId,
                EngineId = e1.EngineId,
                IsVerifiedSerialNumber = e1.IsVerifiedSerialNumber,
                RealmBoatProfileId = profile.Id,
                RealmId = (e1 as RealmEngineInfo).Id,
                Runtime = (decimal) e1.Runtime,
                SerialNumber = e1.SerialNumber,
                SoftwareId = e1.SoftwareId,
                LastModifiedDate = e1.LastModifiedDate,
                Description = e1.Description,
                ModelNumber = e1.ModelNumber,
                HorsePower = e1.HorsePower,
                Displacement = e1.Displacement,
                NumberOfCylinders = e1.NumberOfCylinders,
                GearRatio = e1.GearRatio,
                YearBuilt = e1.YearBuilt,
                WarrantyStartDate = e1.WarrantyStartDate,
                WarrantyEndDate = e1.WarrantyEndDate,
                ExtendedWarrantyEndDate = e1.ExtendedWarrantyEndDate,
                ExtendedWarrantyLevel = e1.ExtendedWarrantyLevel,
                RegistrationDealerNumber = e1.RegistrationDealerNumber,
                RegistrationCountry = e1.RegistrationCountry,
                MaintenanceItemsJSON = e1.MaintenanceItemsJSON
            });

            // Slot 2 is read even when the boat has one engine. Whatever GetEngineInfo returns for
            // that slot is mapped exactly as slot 1 is.
            var e2 = profile.GetEngineInfo(2);
            results.Add(new EngineViewModel
            {
                CalibrationId = e2.CalibrationId,
                EngineId = e2.EngineId,
                IsVerifiedSerialNumber = e2.IsVerifiedSerialNumber,
                RealmBoatProfileId = profile.Id,
                RealmId = (e2 as RealmEngineInfo).Id,
                Runtime = (decimal) e2.Runtime,
                SerialNumber = e2.SerialNumber,
                SoftwareId = e2.SoftwareId,
                LastModifiedDate = e2.LastModifiedDate,
                Description = e2.Description,
                ModelNumber = e2.ModelNumber,
                HorsePower = e2.HorsePower,
                Displacement = e2.Displacement,
                NumberOfCylinders = e2.NumberOfCylinders,
                GearRatio = e2.GearRatio,
                YearBuilt = e2.YearBuilt,
                WarrantyStartDate = e2.WarrantyStartDate,
                WarrantyEndDate = e2.WarrantyEndDate,
                ExtendedWarrantyEndDate = e2.ExtendedWarrantyEndDate,
                ExtendedWarrantyLevel = e2.ExtendedWarrantyLevel,
                RegistrationDealerNumber = e2.RegistrationDealerNumber,
                RegistrationCountry = e2.RegistrationCountry,
                MaintenanceItemsJSON = e2.MaintenanceItemsJSON
            });

            // Slot 3 follows the same copy as slots 1 and 2. Any change to one block has to be
            // repeated here to keep the entries consistent.
            var e3 = profile.GetEngineInfo(3);
            results.Add(new EngineViewModel
            {
                CalibrationId = e3.CalibrationId,
                EngineId = e3.EngineId,
                IsVerifiedSerialNumber = e3.IsVerifiedSerialNumber,
                RealmBoatProfileId = profile.Id,
                RealmId = (e3 as RealmEngineInfo).Id,
                Runtime = (decimal) e3.Runtime,
                SerialNumber = e3.SerialNumber,
                SoftwareId = e3.SoftwareId,
                LastModifiedDate = e3.LastModifiedDate,
                Description = e3.Description,
                ModelNumber = e3.ModelNumber,
                HorsePower = e3.HorsePower,
                Displacement = e3.Displacement,
                NumberOfCylinders = e3.NumberOfCylinders,
                GearRatio = e3.GearRatio,
                YearBuilt = e3.YearBuilt,
                WarrantyStartDate = e3.WarrantyStartDate,
                WarrantyEndDate = e3.WarrantyEndDate,
                ExtendedWarrantyEndDate = e3.ExtendedWarrantyEndDate,
                ExtendedWarrantyLevel = e3.ExtendedWarrantyLevel,
                RegistrationDealerNumber = e3.RegistrationDealerNumber,
                RegistrationCountry = e3.RegistrationCountry,
                MaintenanceItemsJSON = e3.MaintenanceItemsJSON
            });

            // Slot 4 is the last position requested. No slot beyond 4 is ever read, whatever the
            // profile holds.
            var e4 = profile.GetEngineInfo(4);
            results.Add(new EngineViewModel
            {
                CalibrationId = e4.CalibrationId,
                EngineId = e4.EngineId,
                IsVerifiedSerialNumber = e4.IsVerifiedSerialNumber,
                RealmBoatProfileId = profile.Id,
                RealmId = (e4 as RealmEngineInfo).Id,
                Runtime = (decimal) e4.Runtime,
                SerialNumber = e4.SerialNumber,
                SoftwareId = e4.SoftwareId,
                LastModifiedDate = e4.LastModifiedDate,
                Description = e4.Description,
                ModelNumber = e4.ModelNumber,
                HorsePower = e4.HorsePower,
                Displacement = e4.Displacement,
                NumberOfCylinders = e4.NumberOfCylinders,
                GearRatio = e4.GearRatio,
                YearBuilt = e4.YearBuilt,
                WarrantyStartDate = e4.WarrantyStartDate,
                WarrantyEndDate = e4.WarrantyEndDate,
                ExtendedWarrantyEndDate = e4.ExtendedWarrantyEndDate,
                ExtendedWarrantyLevel = e4.ExtendedWarrantyLevel,
                RegistrationDealerNumber = e4.RegistrationDealerNumber,
                RegistrationCountry = e4.RegistrationCountry,
                MaintenanceItemsJSON = e4.MaintenanceItemsJSON
            });

            // Index i of the result holds slot i + 1, so index 0 is slot 1 and index 3 is slot 4.
            return results;
        }
        /// <summary>
        /// The engine must be a RealmEngineInfo, since both ids are read through the `as` cast
        /// without a null check. The profile id here is whatever the engine record stores, so it
        /// links the engine to its boat without needing the profile object.
        /// </summary>
        public static EngineViewModel MapToViewModel(this IEngineInfo engine)
        {
            // The field list matches the four slot blocks in MapEnginesToViewModel, including the
            // decimal conversion of Runtime.
            return new EngineViewModel
            {
                CalibrationId = engine.CalibrationId,
                EngineId = engine.EngineId,
                IsVerifiedSerialNumber = engine.IsVerifiedSerialNumber,
                RealmBoatProfileId = (engine as RealmEngineInfo).ProfileId,
                RealmId = (engine as RealmEngineInfo).Id,
                Runtime = (decimal)engine.Runtime,
                SerialNumber = engine.SerialNumber,
                SoftwareId = engine.SoftwareId,
                LastModifiedDate = engine.LastModifiedDate,
                Description = engine.Description,
                ModelNumber = engine.ModelNumber,
                HorsePower = engine.HorsePower,
                Displacement = engine.Displacement,
                NumberOfCylinders = engine.NumberOfCylinders,
                GearRatio = engine.GearRatio,
                YearBuilt = engine.YearBuilt,
                WarrantyStartDate = engine.WarrantyStartDate,
                WarrantyEndDate = engine.WarrantyEndDate,
                ExtendedWarrantyEndDate = engine.ExtendedWarrantyEndDate,
                ExtendedWarrantyLevel = engine.ExtendedWarrantyLevel,
                RegistrationDealerNumber = engine.RegistrationDealerNumber,
                RegistrationCountry = engine.RegistrationCountry,
                MaintenanceItemsJSON = engine.MaintenanceItemsJSON
            };
        }
    }
}
