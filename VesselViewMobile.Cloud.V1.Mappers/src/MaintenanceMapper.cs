/*
 * Maps a maintenance log entry and its logged items into cloud view models. MapToViewModel copies
 * the entry's own fields and calls MapItemsToViewModel to build the nested item list. That method
 * stamps each item with the entry's Id, so items and entry stay linked.
 */
using GenericDataAccess.Profile.Maintenance;
using RealmDAL.Models.Profile.Maintenance;
using System.Collections.Generic;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;

namespace VesselViewMobile.Cloud.V1.Mappers
{
    public static class MaintenanceMapper
    {
        public static List<MaintenanceLogEntryViewModel> MapMaintenanceLogsToViewModels(
            this List<IMaintenanceLogEntry> logs)
        {
            return new List<MaintenanceLogEntryViewModel>();
        }

        public static MaintenanceLogEntryViewModel MapToViewModel(this IMaintenanceLogEntry log)
        {
            // DateOfService.DateTime keeps the clock reading and drops the offset. ServicedBy is
            // sent as its integer value, and the entry's ProfileId becomes RealmBoatProfileId.
            return new MaintenanceLogEntryViewModel
            {
                DateOfService = log.DateOfService.DateTime,
                DealerName = log.DealerName,
                EngineId = log.EngineId,
                HoursAtService = log.HoursAtService,
                IsDeleted = log.IsDeleted,
                RealmBoatProfileId = log.ProfileId,
                Notes = log.Notes,
                RealmId = log.Id,
                ServicedBy = (int)log.ServicedBy,
                MaintenanceLogItems = MapItemsToViewModel(log),
                LastModifiedDate = log.LastModifiedDate
            };
        }

        /// <summary>
        /// Items keep the order of LoggedItems, and an entry with no items gives an empty list.
        /// Each item must be a RealmItemLogEntry with a non-null Item, because both are
        /// dereferenced without checks.
        /// </summary>
        public static List<MaintenanceLogItemViewModel> MapItemsToViewModel(this IMaintenanceLogEntry log)
        {
            var logs = new List<MaintenanceLogItemViewModel>();

            foreach (var item in log.LoggedItems)
            {
                // The item type is sent as the Item's ShortName, not as an id. The parent link is
                // the log's Id, taken from the entry passed in rather than from the item.
                logs.Add(new MaintenanceLogItemViewModel
                {
                    Inspected = item.Inspected,
                    Replaced = item.Replaced,
                    MaintenanceItemType = item.Item.ShortName,
                    MaintenanceLogEntryRealmId = log.Id,
                    RealmId = (item as RealmItemLogEntry).Id,
                    LastModifiedDate = item.LastModifiedDate
                });
            }

            return logs;
        }
    }
}
