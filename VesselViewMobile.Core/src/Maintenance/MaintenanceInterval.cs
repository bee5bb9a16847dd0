/*
 * Data holder that pairs a maintenance item with whole-number engine hours and calendar days for
 * inspection and replacement.
 */
using GenericDataAccess.Profile.Maintenance;

namespace VesselViewMobile.Core.Maintenance
{
    public class MaintenanceInterval
    {
        public IMaintenanceItem Item { get; set; }
        public int InspectEngineHoursRemaining { get; set; }
        public int ReplaceEngineHoursRemaining { get; set; }
        public int InspectCalendarDaysRemaining { get; set; }
        public int ReplaceCalendarDaysRemaining { get; set; }
    }
}
