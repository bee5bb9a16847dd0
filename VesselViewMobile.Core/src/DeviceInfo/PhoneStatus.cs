/*
 * Holds the application state in a single static property shared by the whole process.
 */
namespace VesselViewMobile.Core.DeviceInfo
{
    public static class PhoneStatus
    {
        public static AppState ApplicationState { get; set; }
    }
}
