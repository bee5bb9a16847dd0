/*
 * Builds the Realm configuration for the old saved-fault store and moves its records into the
 * current fault records during migration. Records at schema 19 or older first get an empty UserId
 * in the new file. Records at 21 or older are then read from the old file, oldest first, and live
 * ones either raise the count of a fault found through IRepositoryHelper or are rebuilt as new
 * RealmFault objects with placeholder texts.
 */
using GenericDataAccess;
using GenericDataAccess.Faults;
using Realms;
using RealmDAL.Helpers;
using RealmDAL.Models;
using RealmDAL.Models.Faults;
using System;
using System.Linq;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace RealmDAL
{
    public partial class RealmFactory
    {
        public static RealmConfiguration MigrateOldSavedFaults()
        {
            var config = new RealmConfiguration("savedfault.realm")
            {
                SchemaVersion = 22,
                MigrationCallback = (migration, oldSchemaVersion) =>
                {
                    // Both version tests can match: a file at schema 18 runs this block and the
                    // next one, a file at 20 runs only the next one.
                    if (oldSchemaVersion <= 19)
                    {
                        var allSavedFaults19 = migration.NewRealm.All("RealmSavedFault");
                        foreach (var newFault in allSavedFaults19)
                        {
                            //No condition on this, just blanket update.
                            newFault.UserId = "";
                        }
                    }
                    if (oldSchemaVersion <= 21)
                    {
                        var oldFaults21 = migration.OldRealm.All("RealmSavedFault");
                        // Sorting by TimeStamp feeds the records oldest first into the lookup and
                        // the count increase, so the counts grow in time order.
                        var sortedFaults = oldFaults21.ToList().OrderBy(f => f.TimeStamp);

                        IRepositoryHelper _repoHelper = DependencyService.Get<IRepositoryHelper>();
                        foreach (var oldFault in sortedFaults)
                        {
                            if(oldFault.IsDeleted == false)
                            {
                                //Only add on valid records. Deleted will be removed
                                var userId = (string)oldFault.ProfileId;
                                var faultKey = (string)oldFault.FaultKey;
                                var engineId = (int)oldFault.EngineId;

                                // The variable named userId holds the old record's ProfileId,
                                // which is what the lookup receives.
                                var faultVal = _repoHelper.GetFault(userId, faultKey, engineId, true);
                                if (faultVal != null)
                                {
                                    // An existing fault only has its count raised with this
                                    // record's time, and its LastModifiedDate is left alone.
                                    faultVal.IncreaseCountWithNoLastModifiedDate(oldFault.TimeStamp);
                                }
                                else
                                {
                                    // The base fault JSON is built from the old text numbers for
                                    // universal faults, and from key, engine and time alone for
                                    // legacy ones.
                                    var baseFaultJson = "";
                                    if (oldFault.IsUniversalFault)
                                    {
                                        //Generate modern universal fault object
                                        baseFaultJson = FaultMigrationHelper.CreateUniversalBaseFault(oldFault.ActionTextNumber, oldFault.FailureTypeNumber, oldFault.FaultKey, oldFault.LongTextNumber, engineId, oldFault.ShortTextNumber, oldFault.TimeStamp);
                                    }
                                    else
                                    {
                                        //Generate legacy fault object
                                        baseFaultJson = FaultMigrationHelper.CreateLegacyBaseFault(faultKey, engineId, oldFault.TimeStamp);
                                    }
                                    if (!String.IsNullOrEmpty(baseFaultJson)) //Don't save garbage
                                    {
                                        var newFault = new RealmFault();
                                        newFault.Id = (string)oldFault.Id; //Keep the old Id
                                        newFault.ProfileId = (string)oldFault.ProfileId;
                                        newFault.BaseFaultJSON = baseFaultJson;
                                        newFault.FaultId = FaultMigrationHelper.GetFaultId(oldFault.FaultKey);
                                        newFault.FaultKey = (string)oldFault.FaultKey;
                                        newFault.IsUniversalFault = oldFault.IsUniversalFault;
                                        newFault.SoftwareVersion = (string)oldFault.SoftwareVersion;
                                        newFault.TimeStamp = (DateTimeOffset)oldFault.TimeStamp;
                                        newFault.EnginePosition = (int)oldFault.EngineId;
                                        
                                        int newVal;
                                        // A null or non-numeric text number makes TryParse return
                                        // false, so the field keeps its default; for example "12"
                                        // sets 12, while null sets nothing.
                                        if (Int32.TryParse((oldFault.ActionTextNumber != null ? oldFault.ActionTextNumber.ToString() : null), out newVal)) {newFault.ActionId = newVal;}
                                        if (Int32.TryParse((oldFault.ShortTextNumber != null ? oldFault.ShortTextNumber.ToString() : null), out newVal)) {newFault.ShortId = newVal;}
                                        if (Int32.TryParse((oldFault.LongTextNumber != null ? oldFault.LongTextNumber.ToString() : null), out newVal)) {newFault.LongId = newVal;}

                                        newFault.FaultTypeText = "";
                                        newFault.FailureTypeText = "";
                                        // Only generic resource texts can be stored here, so the
                                        // fault is marked with IsTranslationComplete false.
                                        newFault.ActionText = AppResources.FaultCheckWithTechnicianForMoreInfo;
                                        newFault.ShortText = AppResources.Engine + " " + AppResources.Fault; //This is just a title. We can't lookup data like this without data already being stored.
                                        newFault.LongText = "";
                                        newFault.IsTranslationComplete = false;
                                        newFault.IsSilenced = false;
                                        newFault.IsBlocked = false;
                                        newFault.IsDeleted = (bool)oldFault.IsDeleted;
                                        // Zero is the smallest tick value, so any later change
                                        // with a real timestamp carries a higher LastModifiedDate.
                                        newFault.LastModifiedDate = 0;
                                        // The new fault starts at a count of 1 for this record.
                                        newFault.FaultCount = 1;
                                        newFault.Save();
                                    }
                                }
                            }
                        }
                    }
                }
            };
            return config;
        }
    }
}
