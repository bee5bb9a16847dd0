/*
 * Builds the fault cache Realm configuration at schema version 22. When an older file is opened,
 * the migration copies details from each matching old cached record onto repository faults, then
 * flags faults named by non-deleted old ignored records as silenced. The repository helper comes
 * from the Xamarin.Forms dependency service, so it must be registered before this configuration
 * opens the Realm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Xamarin.Forms;
using VesselViewMobile.Globalization;
using VesselViewMobile.Cloud.Models;
using GenericDataAccess.Faults;
using GenericDataAccess;

namespace RealmDAL
{
    public partial class RealmFactory
    {
        public static RealmConfiguration MigrateOldSilencedFaults()
        {
            RealmConfiguration config = new RealmConfiguration("faultCache.realm");
            config.SchemaVersion = 22;
            config.MigrationCallback = (migration, oldSchemaVersion) =>
            {
                // Only files at version 21 or lower run the migration steps.
                if (oldSchemaVersion <= 21)
                {
                    // Old records are read as dynamic objects by class name, because their old
                    // schema has no typed model here.
                    List<dynamic> newIgnoredFaultList = migration.OldRealm.All("RealmIgnoredFault").ToList<dynamic>();
                    List<dynamic> currentCachedFaults = migration.OldRealm.All("RealmCachedFault").ToList<dynamic>();
                    IRepositoryHelper dataService = DependencyService.Get<IRepositoryHelper>();

                    foreach (IRealmFault prevFault in dataService.GetAllFromRepository<IRealmFault>().ToList())
                    {
                        // A universal fault matches a cached record on key alone; any other fault
                        // must also match on software version. If nothing matches, FirstOrDefault
                        // gives null.
                        dynamic baseFault = prevFault.IsUniversalFault
                            ? currentCachedFaults.FirstOrDefault(fault => fault.FaultKey == prevFault.FaultKey)
                            : currentCachedFaults.FirstOrDefault(fault => fault.FaultKey == prevFault.FaultKey && fault.SoftwareVersion == prevFault.SoftwareVersion);

                        // Faults with no match or an incomplete cached record are left unchanged.
                        if (baseFault != null && !baseFault.IsIncomplete)
                        {
                            string id = prevFault.BaseFaultJSON;
                            int subStr = prevFault.ActionId;
                            int subStr2 = prevFault.ShortId;
                            int subStr3 = prevFault.LongId;

                            string sub1 = baseFault.FaultTypeId == null ? null : baseFault.FaultTypeId.ToString();
                            string sub2 = baseFault.FailureTypeId == null ? null : baseFault.FailureTypeId.ToString();


                            // A null or non-numeric id leaves the parsed value at 0; for example,
                            // a null FailureTypeId is passed on as 0.
                            int.TryParse(sub1, out int FaultTypeId);
                            int.TryParse(sub2, out int FailureTypeId);
                            dataService.UpdateFaultTranslationsNoLastModifiedDate(prevFault, id, FaultTypeId, FailureTypeId,
                                subStr, subStr2, subStr3,
                                baseFault.FaultTypeText, baseFault.FailureType, baseFault.Action, baseFault.ShortDescription,
                                baseFault.LongDescription, false);

                        }

                    }

                    foreach (dynamic fault in newIgnoredFaultList)
                    {
                        // Old ignored records marked deleted do not silence anything.
                        if (!fault.IsDeleted)
                        {
                            string profileId = fault.ProfileId;
                            string faultKey = fault.FaultKey;
                            int engineId = (int)fault.EngineId;
                            IRealmFault ignoredFault = dataService.GetFault(profileId, faultKey, engineId, true);

                            // No fault is found for this profile, key and engine, so the ignored
                            // record is dropped.
                            if (ignoredFault != null)
                            {
                                ignoredFault.SetIsSilencedNoLastModifiedDate(true);

                            }
                        }
                    }
                }
            };

            return config;
        }

    }
}
