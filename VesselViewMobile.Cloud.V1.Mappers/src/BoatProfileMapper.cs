/*
 * Converts stored boat profiles into the cloud BoatProfileData model, one at a time or as a whole
 * list. The single-profile method copies each field straight across and renames Id to RealmId. It
 * passes the nested module record to ModuleDataMapper's MapToViewModel. The list method calls the
 * single-profile method once per element.
 */
using GenericDataAccess;
using GenericDataAccess.Profile;
using RealmDAL.Models.Profile;
using System.Collections.Generic;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;

namespace VesselViewMobile.Cloud.V1.Mappers
{
    public static class BoatProfileMapper
    {
        /// <summary>
        /// No field is validated or transformed. A null ModuleData stays null because of the
        /// null-conditional call, while a non-null one must be the Realm module type that
        /// ModuleDataMapper casts to.
        /// </summary>
        public static BoatProfileData MapToBoatProfileData(this IBoatProfile data)
        {
            return new BoatProfileData
            {
                BoatName = data.BoatName,
                FuelOnBoard = data.FuelOnboard,
                FuelRemaining = data.FuelRemaining,
                FuelUsed = data.FuelUsed,
                FuelUsedResetPending = data.FuelUsedResetPending,
                IsOfflineFuelAdded = data.IsOfflineFuelAdded,
                OfflineFuel = data.OfflineFuel,
                AverageFuelFlow = data.AverageFuelFlow,
                HIN = data.HIN,
                IsDeleted = data.IsDeleted,
                IsSetupComplete = data.IsSetupComplete,
                ModuleData = data.ModuleData?.MapToViewModel(),
                ModuleId = data.ModuleId,
                FuelTankCapacity = data.FuelTankCapacity,
                NumberOfEngines = data.NumberOfEngines,
                ActiveSensors = data.ActiveSensors,
                BoatHouseBulletinData = data.BoatHouseBulletinData,
                BoatHouseBulletinTopSpeed = data.BoatHouseBulletinTopSpeed,
                BoatHouseBulletinTopSpeedRPM = data.BoatHouseBulletinTopSpeedRPM,
                RealmId = data.Id,
                LastModifiedDate = data.LastModifiedDate
            };
        }

        /// <summary>
        /// The output keeps the input's order and length, and an empty list gives an empty list.
        /// The argument must be exactly List&lt;IBoatProfile&gt;, because List&lt;T&gt; is
        /// invariant and a list of a concrete profile class will not bind to this overload.
        /// </summary>
        public static List<BoatProfileData> MapToBoatProfileData(this List<IBoatProfile> profiles)
        {
            var result = new List<BoatProfileData>();

            foreach (var profile in profiles)
            {
                result.Add(profile.MapToBoatProfileData());
            }

            return result;
        }
    }
}
