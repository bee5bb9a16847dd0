/*
 * Message keys for MessagingCenter; FaultService subscribes to START_FAULT_SERVICE and publishes
 * NEW_FAULT_ALERT.
 */
namespace VesselViewMobile.Core.Faults.Models
{
    public class FaultConstants
    {
        public FaultConstants()
        {
        }

        public static string NEW_FAULT_ALERT = "NEW_FAULT_ALERT";
        public static string START_FAULT_SERVICE = "START_FAULT_SERVICE";
        public static string FAULT_BLOCKED = "FAULT_BLOCKED";
    }
}
