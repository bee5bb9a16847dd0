using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using GenericDataAccess;
using VesselViewMobile.Cloud;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using GenericDataAccess.Performance;
using GenericDataAccess.Dealer;
using GenericDataAccess.Checklist;
using GenericDataAccess.Faults;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;
using VesselViewMobile.Cloud.Models.V1.Models.Configuration;
using VesselViewMobile.Cloud.Models.V1.Models.Engine;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist;
using VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer;
using VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun;
using VesselViewMobile.Cloud.Models.V1.Models.Faults;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Settings;
using Plugin.Connectivity;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Media;
using VesselViewMobile.Cloud.Models.V1.Models.Moment;
using GenericDataAccess.Moments;
using VesselViewMobile.Cloud.Models.V1.Models.Moment.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Moment.Responses;
using VesselViewMobile.Globalization.Resx;
using System.Globalization;
using Xamarin.Essentials;

[assembly: Dependency(typeof(VesselViewMobile.Core.Cloud.SyncService))]

namespace VesselViewMobile.Core.Cloud
{
    /// <summary>
    /// The assembly attribute above registers this class with DependencyService, so callers obtain
    /// it through DependencyService.Get. It also implements ISyncErrorSender so that every error
    /// message goes out under that sender type, while progress and completion messages use
    /// ISyncService; a subscriber can therefore listen for errors on their own.
    /// </summary>
    public class SyncService : ISyncService, ISyncErrorSender
    {
        /// <summary>
        /// Resolved once in the constructor, so an ICloudService implementation must already be
        /// registered when this service is first created. The sections read UserId from it at call
        /// time, and the two top-level syncs read IsUserAuthenticated before doing any work.
        /// </summary>
        private ICloudService _cloudService;
        /// <summary>
        /// UTC time of the last successful vessel or full sync, or of the last SyncOnAppStateChange
        /// that passed its check. It starts at DateTime.MinValue, so the first app state change
        /// always passes the wait-time check.
        /// </summary>
        private DateTime _lastBackgroundSyncTime;
        private int _backgroundSyncWaitTime = 2; // In minutes, if time since last sync is > backgroundSyncWaitTime, then the app will sync in the background on pause/resume

        public SyncService()
        {
            _cloudService = DependencyService.Get<ICloudService>();
        }

        /// <summary>
        /// Lighter sync used by SyncOnAppStateChange when auto sync is off. It covers only boats
        /// and the steps chained to them, all run silently, so those sections send no start
        /// messages and write no last sync dates of their own.
        /// </summary>
        public async Task SyncVesselData()
        {
            try
            {
                // Returns with no message and no metrics event when the user is signed out, unlike
                // SyncUserData, which reports ALL_SYNC_ERROR in that case.
                if (!_cloudService.IsUserAuthenticated) return;

                // Products
                var boatProfilesTask = SyncBoatProfiles(true, true, new []{ true, true, true, true, true }, new Func<bool, bool, Task>[] { SyncEngines, SyncMaintenance, SyncFaults });
                // Only three steps follow the boats here (engines, maintenance and faults), with
                // no moments step. The five silence flags are read by position, so only the first
                // three are used. Awaiting WhenAll on a single task behaves the same as awaiting
                // that task directly.
                await Task.WhenAll(boatProfilesTask);

                // This point is reached after the chain finishes even if a section inside it
                // failed, because each section catches and logs its own errors. The Failure event
                // in the catch fires only for exceptions that escape them.
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Data Sync", new Dictionary<string, string> { { "Type", "Vessel" }, { "Result", "Success" } });
                // This sends VESSEL_SYNC_COMPLETE rather than ALL_SYNC_COMPLETE, so listeners
                // waiting for a full sync are not triggered by this lighter one.
                MessagingCenter.Send<ISyncService>(this, SyncConstants.VESSEL_SYNC_COMPLETE);
                // The throttle time is reset only on this success path. A failed vessel sync keeps
                // the previous time, so the next pause or resume may try again sooner.
                _lastBackgroundSyncTime = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Data Sync", new Dictionary<string, string> { { "Type", "Vessel" }, { "Result", "Failure" } });
                SystemLog.Instance.Error($"Error syncing Vessel Data. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Full sync of every section. forceSync re-uploads every local record instead of only the
        /// unsynced ones. isSilent is passed only into the boat chain; checklists, dealers,
        /// configuration and performance runs send their messages regardless of it.
        /// </summary>
        public async Task SyncUserData(bool forceSync = false, bool isSilent = false)
        {
            try
            {
                // The start message is sent before the authentication check, so a listener sees a
                // start followed by ALL_SYNC_ERROR when the user is not signed in.
                MessagingCenter.Send<ISyncService>(this, SyncConstants.ALL_SYNC_START);
                SystemLog.Instance.Info("Sync All data initiated.");
                if (!_cloudService.IsUserAuthenticated)
                {
                    MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.ALL_SYNC_ERROR);
                    SystemLog.Instance.Error("Sync All data failed. User not authenticated.");
                    return;
                }

                // Products
                await SyncUserProfile(forceSync);
                // The boat chain is boats, then engines, maintenance, faults and moments in that
                // order, running alongside the other sections. Each of its steps is silent when
                // the whole sync is silent. Performance runs follow the boats, whose records a
                // downloaded run is joined to.
                var boatProfilesTask = SyncBoatProfiles(forceSync, isSilent, new []{ isSilent, isSilent, isSilent, isSilent }, new Func<bool, bool, Task>[] { SyncEngines, SyncMaintenance, SyncFaults, SyncMoments });
                // Started without awaiting, so configuration, checklists and dealers run alongside
                // the boat chain instead of one after another.
                var configurationsTask = SyncConfigurations(forceSync);
                var checkListTask = SyncChecklists(forceSync);
                var preferredDealersTask = SyncPreferredDealers(forceSync);
                // ContinueWith with no options runs its continuation however the boat task ended.
                // Unwrap turns the resulting Task<Task> into one task that completes when
                // SyncPerformanceRuns itself completes, so the WhenAll below waits for the whole
                // run sync and not merely for its start. Because the boat task includes its
                // chained steps, performance runs begin only after faults and moments have also
                // finished.
                var performanceRunsTask = boatProfilesTask.ContinueWith(t => SyncPerformanceRuns(forceSync)).Unwrap();

                // Each section catches its own exceptions, so WhenAll normally completes, and
                // ALL_SYNC_COMPLETE is sent even when some sections have already sent their own
                // error messages.
                await Task.WhenAll(checkListTask, preferredDealersTask, performanceRunsTask, boatProfilesTask, configurationsTask);

                // The overall last sync date is written only on this path; an exception that
                // reaches the catch below leaves the previous date in place.
                SetLastSync(forceSync);
                MessagingCenter.Send<ISyncService>(this, SyncConstants.ALL_SYNC_COMPLETE);
                _lastBackgroundSyncTime = DateTime.UtcNow;
                SystemLog.Instance.Info("Sync All data completed.");
            }
            catch (Exception ex)
            {
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Data Sync", new Dictionary<string, string> { { "Type", "All" }, { "Result", "Failure" } });
                MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.ALL_SYNC_ERROR);
                SystemLog.Instance.Error($"SyncService.SyncUserData Sync All Failed msg: {ex.Message}");
            }
        }

        /// <summary>
        /// Uploads master checklists, merges the cloud copies and then syncs day checklists. When
        /// the merge retires same-named local lists, the method calls itself again so those
        /// deletions are uploaded in a further pass. The main block catches its own errors, and the
        /// day checklist step and the messages after it run whether or not that block failed.
        /// </summary>
        public async Task SyncChecklists(bool forceSync = false)
        {
            bool reSyncRequired = false;
            try
            {
                MessagingCenter.Send<ISyncService>(this, SyncConstants.CHECKLISTS_SYNC_START);

                await Task.Delay(1000);
                // The deletion cascade below looks for IsDeleted entries in the list built from
                // this query, so it relies on the query also returning deleted lists.
                var uploadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IMasterChecklist>(_cloudService.UserId, true);

                // Without forceSync only lists whose IsSynced is false are sent; with it every
                // list goes up. The same list drives the cascade below, so a forced sync re-marks
                // the day lists of every deleted master list.
                var listsToSync = forceSync ? uploadList : uploadList.Where(x => !x.IsSynced).ToList();
                // The cascade runs even when this result is empty; only the merge further down
                // depends on its count.
                var syncedChecklists = await _cloudService.SyncChecklists(listsToSync);

                // Stored as UTC text in the invariant "U" pattern (weekday, day, month name, year
                // and 24-hour time). It is written before the merge, so the date is set even if
                // the merge then throws.
                DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.CHECKLISTS_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));

                // A deleted master list takes its day lists with it. Each one is marked deleted
                // and unsynced, so SyncDayChecklists, called after this block, uploads those
                // deletions in the same pass.
                foreach (var checklist in listsToSync)
                {
                    if (checklist.IsDeleted)
                    {
                        var dayLists = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IDayChecklist>().Where(x => x.Parent?.Id == checklist.Id).ToList();
                        if (dayLists.Any())
                        {
                            foreach (var dayList in dayLists)
                            {
                                dayList.SetIsDeleted(true);
                                dayList.SetIsSynced(false);
                            }
                        }
                    }
                }

                if (syncedChecklists.Count > 0)
                {
                    var downloadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IMasterChecklist>(_cloudService.UserId);
                    foreach (var cList in syncedChecklists)
                    {
                        // Local and cloud records are joined by comparing the local Id with the
                        // cloud record's RealmId. Every section except preferred dealers uses the
                        // same pairing.
                        var matchingList = downloadList.FirstOrDefault(x => x.Id == cList.RealmId);

                        if (matchingList != null)
                        {
                            // Ties go to the cloud: with equal LastModifiedDate values the local
                            // list is still overwritten, and only a strictly newer local list is
                            // left as it is. The same comparison is used in every merge in this
                            // class.
                            if (matchingList.LastModifiedDate <= cList.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cList);
                            }
                        }
                        else if (!cList.IsDeleted)
                        {
                            // A cloud list with no local match is treated specially when its name,
                            // with spaces and hyphens removed, parses case-insensitively as a
                            // ChecklistType. For example "Abc-Def Ghi" is tried as "AbcDefGhi".
                            // Enum.TryParse also accepts numeric strings, so a name made only of
                            // digits parses as well.
                            if (Enum.TryParse<ChecklistType>(cList.Name.Replace(" ","").Replace("-",""), true, out ChecklistType type))
                            {
                                // Finds local lists that are not deleted and carry exactly the
                                // same name as the incoming one. The comparison uses the original
                                // name, not the stripped one passed to TryParse.
                                var defaultMatchList = downloadList.Where(x=> x.Name == cList.Name && !x.IsDeleted);
                                var allDaysList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IDayChecklist>();

                                foreach (var list in defaultMatchList)
                                {
                                    // A same-named local list is retired only when no day
                                    // checklist points to it, so a list already used on some day
                                    // is kept. Retiring marks the list deleted and unsynced and
                                    // its items deleted, and sets reSyncRequired so the extra pass
                                    // at the end uploads the change.
                                    if (!list.IsDeleted && allDaysList.All(x => x.Parent?.Id != list.Id))
                                    {
                                        list.SetIsDeleted(true);
                                        list.SetIsSynced(false);
                                        foreach (var item in list.MasterListItems)
                                            item.SetIsDeleted(true);
                                        reSyncRequired = true;
                                    }
                                }
                            }

                            // The new list is created whether or not a same-named list was retired
                            // above, so a local list that is in use stays next to the new one from
                            // the cloud.
                            var newList = DependencyService.Get<IDataObjectFactory>().CreateMasterChecklist(_cloudService.UserId, cList.LastModifiedDate, cList.Name);
                            newList.SetDataFromCloud(_cloudService.UserId, cList);
                            newList.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncChecklists msg: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Checklists" } });
                MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.CHECKLISTS_SYNC_ERROR);
            }

            // Called without forceSync, so day lists go up only when unsynced, including those the
            // cascade above has just marked.
            await SyncDayChecklists();

            // Only the pass that needs no further upload sends the completion and calendar refresh
            // messages, and each extra pass sends CHECKLISTS_SYNC_START again. Another pass
            // follows only if the merge in the current pass retired more lists.
            if (reSyncRequired)
            {
                await SyncChecklists(forceSync);
            }
            else
            {
                MessagingCenter.Send<ISyncService>(this, SyncConstants.CHECKLISTS_SYNC_COMPLETE);
                MessagingCenter.Send<ISyncService>(this, SyncConstants.REFRESH_CALENDAR_ITEMS);
            }
        }

        /// <summary>
        /// Same upload and merge as for master lists, with one extra rule: a day list whose master
        /// checklist id matches no local master checklist is marked deleted. SyncChecklists calls
        /// this after merging master lists, so master lists just created from the cloud already
        /// count as present.
        /// </summary>
        public async Task SyncDayChecklists(bool forceSync = false)
        {
            try
            {
                var uploadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IDayChecklist>(_cloudService.UserId, true);

                var listsToSync = forceSync ? uploadList : uploadList.Where(x => !x.IsSynced).ToList();
                var syncedDayProfiles = await _cloudService.SyncDayChecklists(listsToSync);

                DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.DAY_CHECKLISTS_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));

                if (syncedDayProfiles.Count > 0)
                {
                    var downloadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IDayChecklist>(_cloudService.UserId);
                    foreach (var cList in syncedDayProfiles)
                    {
                        // True when no master checklist in the repository has the id in
                        // RealmMasterChecklistId, that is when the day list's parent is missing
                        // locally. The repository is read without the user id, once for each cloud
                        // day list.
                        var hasDefaultChecklist = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IMasterChecklist>().All(x => x.Id != cList.RealmMasterChecklistId);

                        var matchingList = downloadList.FirstOrDefault(x => x.Id == cList.RealmId);

                        if (matchingList != null)
                        {
                            // When the local list is newer nothing changes, including the orphan
                            // rule below, so a newer local day list is not marked deleted here
                            // even if its parent is missing.
                            if (matchingList.LastModifiedDate <= cList.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cList);
                                if (hasDefaultChecklist)
                                    matchingList.SetIsDeleted(true);
                            }
                        }
                        else if (!cList.IsDeleted)
                        {
                            // The new list is saved before it is flagged deleted, so a day list
                            // from the cloud whose parent is missing still gets a local record,
                            // marked deleted.
                            var newList = DependencyService.Get<IDataObjectFactory>().CreateDayChecklist(cList.Date, _cloudService.UserId, cList.LastModifiedDate);
                            newList.SetDataFromCloud(_cloudService.UserId, cList);
                            newList.Save();
                            if (hasDefaultChecklist)
                                newList.SetIsDeleted(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncDayChecklists msg: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Day Checklists" } });
                MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.CHECKLISTS_SYNC_ERROR);
            }
        }

        /// <summary>
        /// Dealers differ from the other sections in three ways: records are joined on the dealer's
        /// own DealerId, the download query also passes the second repository argument, and the
        /// last sync date is written only after the merge has succeeded.
        /// </summary>
        public async Task SyncPreferredDealers(bool forceSync = false)
        {
            try
            {
                MessagingCenter.Send<ISyncService>(this, SyncConstants.PREFERRED_DEALERS_SYNC_START);

                var uploadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IPreferredDealer>(_cloudService.UserId, true);
                var listsToSync = forceSync ? uploadList : uploadList.Where(x => !x.IsSynced).ToList();
                var syncedDealerProfiles = await _cloudService.SyncPreferredDealers(listsToSync);

                if (syncedDealerProfiles.Count > 0)
                {
                    var downloadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IPreferredDealer>(_cloudService.UserId, true);
                    foreach (var cdealer in syncedDealerProfiles)
                    {
                        var matchingList = downloadList.FirstOrDefault(x => x.Id == cdealer.DealerId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= cdealer.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cdealer);
                            }
                        }
                        else if (!cdealer.IsDeleted)
                        {
                            var newList = DependencyService.Get<IDataObjectFactory>().CreatePreferredDealer(cdealer.DealerId, cdealer.Name, cdealer.Address, cdealer.City
                                , cdealer.State, cdealer.Postal, cdealer.Country, cdealer.Phone, cdealer.Url, (double)cdealer.Latitude, (double)cdealer.Longitude, cdealer.LastModifiedDate
                                , _cloudService.UserId);

                            // Contact permission and the synced flag are set after Save(true).
                            // Marking the new dealer synced keeps it out of the unsynced filter
                            // above, so a dealer just downloaded is not sent back on the next
                            // sync.
                            newList.Save(true);
                            newList.SetContactPermission(cdealer.ContactPermission);
                            newList.SetIsSynced(true);
                        }
                    }
                }

                DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.PREFERRED_DEALERS_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));
                MessagingCenter.Send<ISyncService>(this, SyncConstants.PREFERRED_DEALERS_SYNC_COMPLETE);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncPreferredDealers msg: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Preferred Dealers" } });
                MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.PREFERRED_DEALERS_SYNC_ERROR);
            }
        }

        /// <summary>
        /// Plain upload and merge with start, complete and error messages. It has no silent mode,
        /// and forceSync is its only option.
        /// </summary>
        public async Task SyncPerformanceRuns(bool forceSync = false)
        {
            try
            {
                MessagingCenter.Send<ISyncService>(this, SyncConstants.PERFORMANCE_RUNS_SYNC_START);

                var uploadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IPerformanceRun>(_cloudService.UserId, true);
                var listsToSync = forceSync ? uploadList : uploadList.Where(x => !x.IsSynced).ToList();
                var syncedRuns = await _cloudService.SyncPerformanceRuns(listsToSync);

                DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.PERFORMANCE_RUNS_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));

                if (syncedRuns.Count > 0)
                {
                    var downloadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IPerformanceRun>(_cloudService.UserId);
                    foreach (var crun in syncedRuns)
                    {
                        var matchingList = downloadList.FirstOrDefault(x => x.Id == crun.RealmId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= crun.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, crun);
                            }
                        }
                        else if (!crun.IsDeleted)
                        {
                            // The boat is looked up by the cloud record's RealmBoatProfileId. When
                            // SyncUserData runs this, the boat chain has already merged boats; a
                            // direct call uses whatever boats are stored locally at that moment.
                            var boatProf = DependencyService.Get<IRepositoryHelper>().GetByKey<IBoatProfile>(crun.RealmBoatProfileId);

                            var newRun = DependencyService.Get<IDataObjectFactory>().CreatePerformanceRunFromCloud(crun.RealmId, boatProf, crun.Timestamp
                                , crun.Speed, crun.Time, crun.Notes, crun.LastModifiedDate, _cloudService.UserId);

                            newRun.Save();
                        }
                    }
                }

                MessagingCenter.Send<ISyncService>(this, SyncConstants.PERFORMANCE_RUNS_SYNC_COMPLETE);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncPerformanceRuns msg: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Performance" } });
                MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.PERFORMANCE_RUNS_SYNC_ERROR);
            }
        }

        /// <summary>
        /// Upload only: the first name, last name and SpamMe flag held on the cloud service's
        /// UserProfile are sent through UpdateUserProfile, and nothing is merged into the
        /// repository. A false result is reported as an error but, unlike an exception, records no
        /// metrics event.
        /// </summary>
        public async Task SyncUserProfile(bool forceSync = false)
        {
            try
            {
                MessagingCenter.Send<ISyncService>(this, SyncConstants.USER_PROFILE_SYNC_START);
                var firstName = _cloudService.UserProfile.FirstName;
                var lastName = _cloudService.UserProfile.LastName;
                var spamMe = _cloudService.UserProfile.SpamMe;

                var success = await _cloudService.UpdateUserProfile(firstName, lastName, spamMe);

                if (success)
                {
                    DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.USER_PROFILE_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));

                    MessagingCenter.Send<ISyncService>(this, SyncConstants.USER_PROFILE_SYNC_COMPLETE);
                }
                else
                {
                    SystemLog.Instance.Error($"Error occured in SyncService.SyncUserProfile");
                    MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.USER_PROFILE_SYNC_ERROR);
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncUserProfile msg: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "User Profile" } });
                MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.USER_PROFILE_SYNC_ERROR);
            }
        }

        /// <summary>
        /// Exposed as a delegate property taking forceSync, isSilent for the boat step itself,
        /// silenceCallbacks with one flag per chained step by position, and callback with the steps
        /// to run afterwards. Each chained step gets the same forceSync. The steps run after the
        /// try/catch, so they still run when the boat sync itself failed.
        /// </summary>
        public SyncBoatProfilesHandler SyncBoatProfiles => async (forceSync, isSilent, silenceCallbacks, callback) =>
        {
            try
            {
                if (!isSilent)
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_START);

                // Deleted boats go up too (DeleteProfile leaves them unsynced for this), so the
                // deletion reaches the cloud and the user's other phones.
                var uploadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>(_cloudService.UserId, true);
                var listsToSync = forceSync ? uploadList : uploadList.Where(x => !x.IsSynced).ToList();
                var syncedProfiles = await _cloudService.SyncBoatProfiles(listsToSync);

                if(syncedProfiles.Count > 0)
                {
                    var downloadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>(_cloudService.UserId);
                    foreach (var cProfile in syncedProfiles)
                    {
                        var matchingList = downloadList.FirstOrDefault(x => x.Id == cProfile.RealmId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= cProfile.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cProfile);
                            }
                        }
                        else if(!cProfile.IsDeleted)
                        {
                            // The factory receives the module address, engine count, name and
                            // cloud LastModifiedDate. SetDataFromCloud then applies the cloud
                            // record before Save stores it.
                            var newProfile = DependencyService.Get<IDataObjectFactory>().CreateBoatProfile(cProfile.ModuleAddress, cProfile.NumberOfEngines, cProfile.BoatName, _cloudService.UserId, cProfile.LastModifiedDate);
                            newProfile.SetDataFromCloud(_cloudService.UserId, cProfile);
                            newProfile.Save();
                        }
                    }
                }

                // A silent run writes no BOAT_PROFILE_LAST_SYNC_DATE, so a vessel-only sync leaves
                // that date unchanged.
                if (!isSilent)
                    DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.BOAT_PROFILE_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));

                if (isSilent)
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_COMPLETE_SILENT);
                else
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_COMPLETE);
                
                // Sent after every boat sync that does not throw, silent or not.
                MessagingCenter.Send<ISyncService>(this, SyncConstants.REFRESH_MENU_ITEMS);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncBoatProfiles msg: {ex.Message}");
                
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Boat Profiles" } } );
                // In silent mode a failure is only logged and tracked; no error message reaches
                // listeners.
                if (!isSilent)
                    MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR);
            }

            // Chained steps run one at a time in array order, each awaited before the next starts.
            // A step's failure does not stop the ones after it, because each step catches its own
            // errors.
            if (callback != null)
            {
                // foreach item in callback, run it and use silence boolean list value to determine silence
                foreach (var syncAction in callback)
                {
                    // The silence flag is found by the step's position, so silenceCallbacks must
                    // have at least as many entries as callback. Extra flags are ignored, and a
                    // shorter array would throw IndexOutOfRangeException here, outside the try
                    // block.
                    var i = callback.IndexOf(syncAction);
                    await syncAction(forceSync, silenceCallbacks[i]);
                }
            }
        };

        /// <summary>
        /// Engines come back grouped by cloud boat profile. Each engine is joined on RealmId and
        /// given its enclosing profile's BoatProfileId through SetCloudBoatProfileId.
        /// </summary>
        public Func<bool, bool, Task> SyncEngines => async (forceSync, isSilent) =>
        {
            try
            {
                if (!isSilent)
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.ENGINES_SYNC_START);

                var uploadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IEngineInfo>(_cloudService.UserId);
                var listsToSync = forceSync ? uploadList : uploadList.Where(x => !x.IsSynced).ToList();
                var syncedProfiles = await _cloudService.SyncEngineInfos(listsToSync);

                if(syncedProfiles.Count > 0)
                {
                    var downloadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IEngineInfo>(_cloudService.UserId);
                    foreach (var profile in syncedProfiles)
                    {
                        // The inner loop merges each profile's engines one by one against the
                        // single download list read above.
                        foreach (var engineViewModel in profile.Engines)
                        {
                            var matchingList = downloadList.FirstOrDefault(x => x.Id == engineViewModel.RealmId);

                            if (matchingList != null)
                            {
                                if (matchingList.LastModifiedDate <= engineViewModel.LastModifiedDate)
                                {
                                    matchingList.SetDataFromCloud(_cloudService.UserId, engineViewModel);
                                    // The cloud boat id comes from the enclosing profile, not from
                                    // the engine record itself.
                                    matchingList.SetCloudBoatProfileId(profile.BoatProfileId);
                                }
                            }
                            else
                            {
                                // The factory takes the engine's RealmBoatProfileId, the same
                                // field performance runs use to look up a local boat, while the
                                // cloud boat id from the profile is applied after Save.
                                var newEngine = DependencyService.Get<IDataObjectFactory>().CreateEngineInfo(engineViewModel.RealmBoatProfileId, engineViewModel.EngineId, _cloudService.UserId, engineViewModel.LastModifiedDate);
                                newEngine.SetDataFromCloud(_cloudService.UserId, engineViewModel);
                                newEngine.Save();
                                newEngine.SetCloudBoatProfileId(profile.BoatProfileId);
                            }
                        }
                    }
                }

                // A silent run skips the start message, the last sync date, the complete message
                // and the error message, so a silent engine sync shows up only in the log and
                // metrics.
                if (!isSilent)
                {
                    DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.ENGINES_LAST_SYNC_DATE,
                        DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.ENGINES_SYNC_COMPLETE);
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncEngines msg: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Engines" } } );

                if (!isSilent)
                    MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.ENGINES_SYNC_ERROR);
            }
        };

        /// <summary>
        /// Same shape as engines: logs arrive grouped by cloud boat profile, are joined on RealmId
        /// and take the profile's BoatProfileId. A deleted cloud log with no local match is skipped
        /// rather than created.
        /// </summary>
        public Func<bool, bool, Task> SyncMaintenance => async (forceSync, isSilent) =>
        {
            try
            {
                if (!isSilent)
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.MAINTENANCE_SYNC_START);

                var uploadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IMaintenanceLogEntry>(_cloudService.UserId, true);
                var listsToSync = forceSync ? uploadList : uploadList.Where(x => !x.IsSynced).ToList();
                var syncedProfiles = await _cloudService.SyncMaintenanceLogs(listsToSync);

                if(syncedProfiles.Count > 0)
                {
                    var downloadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IMaintenanceLogEntry>(_cloudService.UserId);

                    foreach (var profile in syncedProfiles)
                    {
                        foreach (var maintViewModel in profile.MaintenanceLogs)
                        {
                            var matchingList = downloadList.FirstOrDefault(x => x.Id == maintViewModel.RealmId);

                            if (matchingList != null)
                            {
                                if (matchingList.LastModifiedDate <= maintViewModel.LastModifiedDate)
                                {
                                    matchingList.SetDataFromCloud(_cloudService.UserId, maintViewModel);
                                    matchingList.SetCloudBoatProfileId(profile.BoatProfileId);
                                }
                            }
                            else if(!maintViewModel.IsDeleted)
                            {
                                // HoursAtService is cast to int, so a fractional value is cut
                                // toward zero; for example 12.7 becomes 12.
                                var newMaintenanceLog = DependencyService.Get<IDataObjectFactory>().CreateMaintenanceLogEntry(maintViewModel.DateOfService, maintViewModel.Notes,
                                    (int)maintViewModel.HoursAtService, maintViewModel.EngineId, maintViewModel.RealmBoatProfileId, _cloudService.UserId, maintViewModel.LastModifiedDate);
                                newMaintenanceLog.SetDataFromCloud(_cloudService.UserId, maintViewModel);
                                newMaintenanceLog.Save();
                                newMaintenanceLog.SetCloudBoatProfileId(profile.BoatProfileId);
                            }
                        }
                    }
                }

                if (!isSilent)
                {
                    DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.MAINTENANCE_LAST_SYNC_DATE,
                        DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.MAINTENANCE_SYNC_COMPLETE);
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncMaintenance msg: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Maintenance" } } );

                if (!isSilent)
                    MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.MAINTENANCE_SYNC_ERROR);
            }
        };

        /// <summary>
        /// Settings are one record rather than a list. The local IUserSettings goes up whole, and
        /// the returned copy replaces the local values when the local LastModifiedDate is not
        /// newer. A null result skips the merge but still writes the last sync date and sends the
        /// complete message.
        /// </summary>
        public async Task SyncConfigurations(bool forceSync = false)
        {
            try
            {
                MessagingCenter.Send<ISyncService>(this, SyncConstants.CONFIGURATION_SYNC_START);

                // Fetched from DependencyService on each call. The object sent to the cloud is the
                // same one updated below.
                IUserSettings _userSettings = DependencyService.Get<IUserSettings>();

                var syncedSettings = await _cloudService.SyncUserSettings(_userSettings);

                if (syncedSettings != null)
                {
                    if (_userSettings.LastModifiedDate <= syncedSettings.LastModifiedDate)
                    {
                        // Compared with the AppResources.ImperialUK resource string, so it matches
                        // only a cloud value equal to that text.
                        if (syncedSettings.UnitsOfMeasure == AppResources.ImperialUK)
                        {
                            // we attempted to force everyone to use the term Imperial and have them use a UK conversion ratio
                            _userSettings.UnitsOfMeasureSelection = UnitsOfMeasure.Imperial;
                        }
                        else
                        {
                            // Enum.Parse here is case-sensitive and throws on a name the enum does
                            // not define. The settings are assigned one at a time, so a failure
                            // partway leaves the earlier ones changed, leaves LastModifiedDate
                            // unchanged and reports the section as an error.
                            _userSettings.UnitsOfMeasureSelection = (UnitsOfMeasure)Enum.Parse(typeof(UnitsOfMeasure), syncedSettings.UnitsOfMeasure);
                        }

                        _userSettings.SpeedUnitsSelection = (SpeedUnits)Enum.Parse(typeof(SpeedUnits), syncedSettings.SpeedUnits);
                        _userSettings.DistanceUnitsSelection = (DistanceUnits)Enum.Parse(typeof(DistanceUnits), syncedSettings.DistanceUnits);
                        _userSettings.VolumeUnitsSelection = (VolumeUnits)Enum.Parse(typeof(VolumeUnits), syncedSettings.VolumeUnits);
                        _userSettings.FuelEconomyUnitsSelection = (FuelEconomyUnits)Enum.Parse(typeof(FuelEconomyUnits), syncedSettings.FuelEconomyUnits);
                        _userSettings.SoundsSelection = (OnOffToggle)Enum.Parse(typeof(OnOffToggle), syncedSettings.Sound);
                        _userSettings.AutoSyncSelection = (OnOffToggle)Enum.Parse(typeof(OnOffToggle), syncedSettings.AutoSync);
                        _userSettings.LanguageSelection = syncedSettings.Language;
                        // new CultureInfo throws for a culture name the platform does not know,
                        // with the same partial-update effect; LanguageSelection has already been
                        // set by then.
                        _userSettings.CultureSelection = new CultureInfo(syncedSettings.Language);
                        _userSettings.EasyConnectSelection = (OnOffToggle)Enum.Parse(typeof(OnOffToggle), syncedSettings.EasyConnect);
                        // Copying the cloud date last means a later sync finds equal dates and
                        // applies the cloud values again, which the <= comparison allows.
                        _userSettings.LastModifiedDate = syncedSettings.LastModifiedDate;
                    }
                }

                DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.CONFIGURATION_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));

                MessagingCenter.Send<ISyncService>(this, SyncConstants.CONFIGURATION_SYNC_COMPLETE);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncConfigurations msg: {ex.Message}");
                
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Settings" } } );
                MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.CONFIGURATION_SYNC_ERROR);
            }
        }

        public Func<bool, bool, Task> SyncMoments => async (forceSync, isSilent) =>
        {
            try
            {
                MessagingCenter.Send<ISyncService>(this, SyncConstants.MOMENTS_SYNC_START);

                var repoHelper = DependencyService.Get<IRepositoryHelper>();
                var uploadListFish = repoHelper.GetAllFromRepository<IFishMoment>(_cloudService.UserId, true);
                var uploadListGeo = repoHelper.GetAllFromRepository<IMoment>(_cloudService.UserId, true);
                var uploadListHaz = repoHelper.GetAllFromRepository<IHazardMoment>(_cloudService.UserId, true);
                var uploadListPhoto = repoHelper.GetAllFromRepository<IPhotoMoment>(_cloudService.UserId, true);
                var uploadListSpeed = repoHelper.GetAllFromRepository<ISpeedMoment>(_cloudService.UserId, true);
                var uploadListFuel = repoHelper.GetAllFromRepository<IFuelMoment>(_cloudService.UserId, true);

                if (!forceSync)
                {
                    uploadListFish = uploadListFish.Where(x => !x.IsSynced).ToList();
                    uploadListGeo = uploadListGeo.Where(x => !x.IsSynced).ToList();
                    uploadListHaz = uploadListHaz.Where(x => !x.IsSynced).ToList();
                    uploadListPhoto = uploadListPhoto.Where(x => !x.IsSynced).ToList();
                    uploadListSpeed = uploadListSpeed.Where(x => !x.IsSynced).ToList();
                    uploadListFuel = uploadListFuel.Where(x => !x.IsSynced).ToList();
                }

                // All six lists are passed even when empty, and the response carries a separate
                // list for each kind, merged one after another below.
                var response = await _cloudService.SyncMoments(uploadListFish, uploadListGeo, uploadListHaz, uploadListPhoto, uploadListSpeed, uploadListFuel);

                // A null response ends the step quietly: no last sync date, no complete message
                // and no error message.
                if (response == null) return;
                repoHelper.SetProperty(SyncConstants.MOMENTS_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));
                
                var allMomentsUploaded = new List<IMoment>(uploadListGeo);
                allMomentsUploaded.AddRange(uploadListFish);
                allMomentsUploaded.AddRange(uploadListHaz);
                allMomentsUploaded.AddRange(uploadListPhoto);
                allMomentsUploaded.AddRange(uploadListSpeed);
                allMomentsUploaded.AddRange(uploadListFuel);

                // We need to update existing info with cloud Ids and images and preserve old values, without overwrite our updated moments with what's in DeviceInfo
                // We shouldn't have to worry about "newer" moments from mobile, because we just updated.  Also, there will never be an updated mobile "Moment" because moments don't update
                // We need the existing moment to update with the new cloud Id
                if (response.FishMoments.Count > 0)
                {
                    var downloadListFish = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IFishMoment>(_cloudService.UserId);
                    foreach (var cFish in response.FishMoments)
                    {
                        var matchingList = downloadListFish.FirstOrDefault(x => x.Id == cFish.RealmId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= cFish.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cFish);
                            }
                        }
                        else if(!cFish.IsDeleted)
                        {
                            var newFishTrip = DependencyService.Get<IDataObjectFactory>().CreateFishMoment(cFish.FishType, cFish.FishSize, _cloudService.UserId, cFish.LastModifiedDate);
                            newFishTrip.SetDataFromCloud(_cloudService.UserId, cFish);
                            newFishTrip.Save();
                        }
                    }
                }
                
                if (response.GeoMoments.Count > 0)
                {
                    var downloadListGeo = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IMoment>(_cloudService.UserId);
                    foreach (var cGeo in response.GeoMoments)
                    {
                        var matchingList = downloadListGeo.FirstOrDefault(x => x.Id == cGeo.RealmId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= cGeo.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cGeo);
                            }
                        }
                        else if(!cGeo.IsDeleted)
                        {
                            var newGeoTrip = DependencyService.Get<IDataObjectFactory>().CreateGeoMoment(_cloudService.UserId, cGeo.LastModifiedDate);
                            newGeoTrip.SetDataFromCloud(_cloudService.UserId, cGeo);
                            newGeoTrip.Save();
                        }
                    }
                }
                
                if (response.HazardMoments.Count > 0)
                {
                    var downloadListHaz = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IHazardMoment>(_cloudService.UserId);
                    foreach (var cHaz in response.HazardMoments)
                    {
                        var matchingList = downloadListHaz.FirstOrDefault(x => x.Id == cHaz.RealmId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= cHaz.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cHaz);
                            }
                        }
                        else if(!cHaz.IsDeleted)
                        {
                            // The cloud BuoyIcon value is cast straight to HazardType, so its
                            // number must match the enum's numbering.
                            var newHazTrip = DependencyService.Get<IDataObjectFactory>()
                                .CreateHazardMoment(cHaz.BuoyText, (HazardType) cHaz.BuoyIcon, _cloudService.UserId, cHaz.LastModifiedDate);
                            newHazTrip.SetDataFromCloud(_cloudService.UserId, cHaz);
                            newHazTrip.Save();
                        }
                    }
                }
                
                if (response.PhotoMoments.Count > 0)
                {
                    var downloadListPhoto = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IPhotoMoment>(_cloudService.UserId);
                    foreach (var cPhoto in response.PhotoMoments)
                    {
                        var matchingList = downloadListPhoto.FirstOrDefault(x => x.Id == cPhoto.RealmId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= cPhoto.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cPhoto);
                            }
                        }
                        else if (!cPhoto.IsDeleted)
                        {
                            var newPhotoTrip = DependencyService.Get<IDataObjectFactory>().CreatePhotoMoment(cPhoto.Tags, _cloudService.UserId, cPhoto.LastModifiedDate);
                            newPhotoTrip.SetDataFromCloud(_cloudService.UserId, cPhoto);
                            newPhotoTrip.Save();
                        }
                    }
                }

                if (response.SpeedMoments.Count > 0)
                {
                    var downloadListSpeed = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<ISpeedMoment>(_cloudService.UserId);
                    foreach (var cSpeed in response.SpeedMoments)
                    {
                        var matchingList = downloadListSpeed.FirstOrDefault(x => x.Id == cSpeed.RealmId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= cSpeed.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cSpeed);
                            }
                        }
                        else if(!cSpeed.IsDeleted)
                        {
                            var newSpeedTrip = DependencyService.Get<IDataObjectFactory>()
                                .CreateSpeedMoment(cSpeed.TimeStamp, cSpeed.Description, cSpeed.Latitude, cSpeed.Longitude, cSpeed.PeakSpeed , cSpeed.RPMAtPeakSpeed, _cloudService.UserId, cSpeed.LastModifiedDate);
                            newSpeedTrip.SetDataFromCloud(_cloudService.UserId, cSpeed);
                            newSpeedTrip.Save();
                        }
                    }
                }
                
                if (response.FuelMoments.Count > 0)
                {
                    var downloadListFuel = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IFuelMoment>(_cloudService.UserId);
                    foreach (var cFuel in response.FuelMoments)
                    {
                        var matchingList = downloadListFuel.FirstOrDefault(x => x.Id == cFuel.RealmId);

                        if (matchingList != null)
                        {
                            if (matchingList.LastModifiedDate <= cFuel.LastModifiedDate)
                            {
                                matchingList.SetDataFromCloud(_cloudService.UserId, cFuel);
                            }
                        }
                        else if(!cFuel.IsDeleted)
                        {
                            // Fuel moments are tied to a boat like engines are: the factory gets
                            // the RealmBoatProfileId, and the cloud BoatProfileId is applied after
                            // Save.
                            var newFuelTrip = DependencyService.Get<IDataObjectFactory>().CreateFuelMoment(cFuel.TimeStamp, cFuel.Description,
                                cFuel.Latitude, cFuel.Longitude, cFuel.RealmBoatProfileId, cFuel.StartingFuelLiters, cFuel.FuelAdjustmentLiters, _cloudService.UserId,
                                cFuel.LastModifiedDate);
                            newFuelTrip.SetDataFromCloud(_cloudService.UserId, cFuel);
                            newFuelTrip.Save();
                            newFuelTrip.SetCloudBoatProfileId(cFuel.BoatProfileId);
                        }
                    }
                }

                
                MessagingCenter.Send<ISyncService>(this, SyncConstants.MOMENTS_SYNC_COMPLETE);
                MessagingCenter.Send<ISyncService>(this, SyncConstants.REFRESH_CALENDAR_ITEMS);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncMoments msg: {ex.Message}");
                
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Moments" } } );
                MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.MOMENTS_SYNC_ERROR);
            }
        };

        private async Task FishForPictures(IMoment newMoment)
        {
            if (newMoment.ImagePath != null && !File.Exists(newMoment.ImagePath))
            {
                await DependencyService.Get<IMediaService>().CopyImgToVvmDirectory(newMoment.ImagePath);
            }
        }

        public Func<bool, bool, Task> SyncFaults => async (forceSync, isSilent) =>
        {
            try
            {
                if (!isSilent)
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.FAULTS_SYNC_START);

                // This query doesn't actually check which profile type you're in...consider it many to many
                // While this seems wrong (a fault for a 2011 engine communicating with a module CAN be considered valid for another vessel with a similar module configuration.  
                // This is specifically a community role, so let's consider this a strength of the community...OR A FLAW!, we don't check for IsTranslationComplete (searched on the cloud)...only if it's been synced...this is weird....
                var uploadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IRealmFault>();
                var listsToSync = forceSync ? uploadList : uploadList.Where(x => !x.IsSynced).ToList();
                
                var syncedProfiles = await _cloudService.SyncFaults(listsToSync);

                if(syncedProfiles.Count > 0)
                {
                    var downloadList = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IRealmFault>();

                    foreach (var profile in syncedProfiles)
                    {
                        foreach (var faultViewModel in profile.Faults)
                        {
                            var matchingList = downloadList.FirstOrDefault(x => x.Id == faultViewModel.RealmId);

                            if (matchingList != null)
                            {
                                if(matchingList.LastModifiedDate <= faultViewModel.LastModifiedDate)
                                {
                                    matchingList.SetDataFromCloud(_cloudService.UserId, faultViewModel);
                                    matchingList.SetCloudBoatProfileId(profile.BoatProfileId);
                                }
                            }
                            else if(!faultViewModel.IsDeleted)
                            {
                                // Timestamp is passed to new DateTime as a tick count, so it must
                                // lie within DateTime's tick range. Otherwise the constructor
                                // throws ArgumentOutOfRangeException and the step ends through the
                                // catch.
                                var newRealmFault = DependencyService.Get<IDataObjectFactory>().CreateRealmFault(faultViewModel.BaseFaultJSON, faultViewModel.RealmBoatProfileId, faultViewModel.FaultKey, faultViewModel.FaultId
                                    , faultViewModel.IsUniversalFault, faultViewModel.SoftwareVersion, faultViewModel.FailureTypeId, faultViewModel.ActionId, faultViewModel.ShortId, faultViewModel.LongId, faultViewModel.EnginePosition
                                    , faultViewModel.FailureTypeText, faultViewModel.FaultTypeText, faultViewModel.ActionText, faultViewModel.ShortText, faultViewModel.LongText, faultViewModel.FaultTypeId
                                    , faultViewModel.IsTranslationComplete, new DateTime(faultViewModel.Timestamp), faultViewModel.LastModifiedDate, faultViewModel.RealmId);
                                newRealmFault.SetDataFromCloud(_cloudService.UserId, faultViewModel);
                                newRealmFault.Save();
                                newRealmFault.SetCloudBoatProfileId(profile.BoatProfileId);
                            }
                        }
                    }
                }

                if (!isSilent)
                {
                    DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.FAULTS_LAST_SYNC_DATE,
                        DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));
                    MessagingCenter.Send<ISyncService>(this, SyncConstants.FAULTS_SYNC_COMPLETE);   
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"SyncService.SyncObservedFaults msg: {ex.Message}");
                
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Section Sync Failure", new Dictionary<string, string> { { "Section", "Faults" } } );
                if (!isSilent)
                    MessagingCenter.Send<ISyncErrorSender>(this, SyncConstants.FAULTS_SYNC_ERROR);
            }
        };

        /// <summary>
        /// A sync runs when syncOnResume is true or when more than _backgroundSyncWaitTime minutes
        /// have passed since the stamped time. With the wait of 2, a call 3 minutes after the last
        /// sync runs one, while a call 90 seconds after is skipped. It is a full sync when auto
        /// sync is on, otherwise the vessel-only sync.
        /// </summary>
        public async Task SyncOnAppStateChange(bool syncOnResume)
        {
            if (syncOnResume || (DateTime.UtcNow - _lastBackgroundSyncTime).TotalMinutes > _backgroundSyncWaitTime)
            {
                // The time is stamped before the sync starts, so another state change during a
                // long sync sees a fresh time and is skipped unless syncOnResume is true. The sync
                // methods stamp it again when they finish successfully.
                _lastBackgroundSyncTime = DateTime.UtcNow;
                if (DependencyService.Get<IUserSettings>().IsAutoSyncEnabled)
                {
                    SystemLog.Instance.Info("Sync User Data OnAppStateChange initiated.");
                    await SyncUserData();
                }
                else
                {
                    SystemLog.Instance.Info("Sync Vessel Data OnAppStateChange initiated.");
                    await SyncVesselData();
                }
            }
            else
            {
                SystemLog.Instance.Info("SyncOnAppStateChange canceled!");
            }
        }

        /// <summary>
        /// Writes only the overall date; each section writes its own date itself.
        /// </summary>
        void SetLastSync(bool forceSync = false)
        {
            // Some columns are visible to all vessels in cloud
            DependencyService.Get<IRepositoryHelper>().SetProperty(SyncConstants.ALL_LAST_SYNC_DATE, DateTime.Now.ToUniversalTime().ToString("U", CultureInfo.InvariantCulture));
        }
    }
}
