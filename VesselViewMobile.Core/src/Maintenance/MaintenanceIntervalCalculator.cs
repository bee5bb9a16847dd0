using GenericDataAccess.Profile.Maintenance;
using System;
using System.Collections.Generic;
using System.Linq;
using VesselViewMobile.Core.Profile;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Maintenance
{
    /// <summary>
    /// Works out how far each maintenance item is from its next inspection and replacement, in
    /// calendar days and engine hours.
    /// </summary>
    public static class MaintenanceIntervalCalculator
    {
        public static List<MaintenanceInterval> GetAllMaintenanceIntervals(double engineHours, int engineId)
        {
            List<MaintenanceInterval> list = new List<MaintenanceInterval>();
            // With no current boat profile the result is an empty list, so nothing is reported as
            // due.
            var boatProfile = DependencyService.Get<IProfileService>().Current;
            if(boatProfile == null)
                return list;

            var boatId = boatProfile?.Id;

            var repo = DependencyService.Get<GenericDataAccess.IRepositoryHelper>();
            var allMaintenance = repo.GetMaintenanceForEngine(boatId, engineId, false);
            var maintenanceItems = repo.GetAllFromRepository<IMaintenanceItem>();
            // Every item gets one entry; -1 in a field means the item has no interval of that
            // kind.
            foreach (var item in maintenanceItems)
            {
                //get a maintenance log entry, for the item we are calculating, where we inspected the item for the most recent engine hours
                var inspectedItem = allMaintenance.Where(log=>log.LoggedItems.Any(itemlog => itemlog.Item.ShortName == item.ShortName && itemlog.Inspected)).OrderByDescending(log=>log.HoursAtService).ThenByDescending(log=> log.DateOfService).FirstOrDefault();
                // The most recent replacement is picked by engine hours first, with the service
                // date only breaking ties.
                var replacedItem = allMaintenance.Where(log => log.LoggedItems.Any(itemlog => itemlog.Item.ShortName == item.ShortName && itemlog.Replaced)).OrderByDescending(log => log.HoursAtService).ThenByDescending(log => log.DateOfService).FirstOrDefault();

                double inspectCalendarDaysRemaining = -1;
                double replaceCalendarDaysRemaining = -1;
                double inspectEngineHoursRemaining = -1;
                double replaceEngineHoursRemaining = -1;


                if (inspectedItem == null) //this condition will only happen at a times where we are not inspecting an item
                {
                    // With no log entry the interval counts from new; the interval is years times
                    // 100, so 100 gives 365 days.
                    inspectCalendarDaysRemaining = item.InspectInterval == -1 ? -1 : (item.InspectInterval * 3.65);
                    // Never logged, so the hours interval counts from zero engine hours; 0 means
                    // overdue or due now.
                    inspectEngineHoursRemaining = item.InspectInterval == -1 ? -1 : Math.Max(0, (item.InspectInterval - engineHours));
                }
                else
                {
                    var addDays = 0;  // there is no minimum days on inspect intervals
                    // Whole years are added as years and any part year as days, so an interval of 150
                    // adds one and a half years; days are floored at 0.
                    inspectCalendarDaysRemaining = Math.Max(addDays, inspectedItem.DateOfService.AddYears(item.InspectInterval / 100).AddDays((item.InspectInterval % 100) * 3.65).Subtract(DateTime.Today).Days); //days interval is really years*100, so days are entered in the percentage.
                    // For example, inspected at 100 hours, interval 50, engine at 130 gives 20
                    // hours left.
                    inspectEngineHoursRemaining = Math.Max(0, (inspectedItem.HoursAtService + item.InspectInterval - engineHours));
                }

                if (replacedItem == null) //this condition will only happen at a times where we are not replacing an item
                {
                    replaceCalendarDaysRemaining = item.ReplaceInterval == -1 ? -1 : (item.ReplaceInterval * 3.65);
                    // Clamped at 0 like the inspect case, so overdue and exactly due both read 0.
                    replaceEngineHoursRemaining = item.ReplaceInterval == -1 ? -1 : Math.Max(0, (item.ReplaceInterval - engineHours));
                }
                else
                {
                    var addDays = 0;
                    // Same years-times-100 rule as the inspect interval; negative day counts
                    // become 0.
                    replaceCalendarDaysRemaining = Math.Max(addDays, replacedItem.DateOfService.AddYears(item.ReplaceInterval / 100).AddDays((item.ReplaceInterval % 100) * 3.65).Subtract(DateTime.Today).Days); //days interval is really years*100, so days are entered in the percentage.
                    replaceEngineHoursRemaining = Math.Max(0, (replacedItem.HoursAtService + item.ReplaceInterval - engineHours));
                }

                // Convert.ToInt32 rounds to the nearest whole number, so 3.65 days becomes 4.
                list.Add(new MaintenanceInterval()
                {
                    Item = item,
                    InspectCalendarDaysRemaining = Convert.ToInt32(inspectCalendarDaysRemaining),
                    ReplaceCalendarDaysRemaining = Convert.ToInt32(replaceCalendarDaysRemaining),
                    InspectEngineHoursRemaining = Convert.ToInt32(inspectEngineHoursRemaining),
                    ReplaceEngineHoursRemaining = Convert.ToInt32(replaceEngineHoursRemaining)
                });
            }
        
            return list;
        }

        /// <summary>
        /// Due means some remaining value is exactly 0; -1 (no interval) never counts.
        /// </summary>
        public static bool AreAnyItemsDue(double engineHours, int engineId)
        {
            return GetAllMaintenanceIntervals(engineHours, engineId).Any(item => item.InspectCalendarDaysRemaining == 0
                                                                                           || item.InspectEngineHoursRemaining == 0
                                                                                           || item.ReplaceCalendarDaysRemaining == 0
                                                                                           || item.ReplaceEngineHoursRemaining == 0);
        }
    }
}
