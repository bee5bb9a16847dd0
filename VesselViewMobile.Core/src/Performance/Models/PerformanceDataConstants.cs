/*
 * Message keys for MessagingCenter performance alerts; PerformanceDataService sends RPM_IDLE_ALERT
 * with each RPM sample while an engine runs.
 */
namespace VesselViewMobile.Core.Performance.Models
{
    public class PerformanceDataConstants
    {
        public PerformanceDataConstants()
        {
        }
        public static string NEW_PERFORMANCE_DATA_ALERT = "NEW_PERFORMANCE_DATA_ALERT";
        public static string RESET_PERFORMANCE_DATA_ALERT = "RESET_PERFORMANCE_DATA_ALERT";
        public static string RPM_IDLE_ALERT = "RPM_IDLE_ALERT";
    }
}
