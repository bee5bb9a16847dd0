/*
 * Names one boat profile by BoatProfileId for removal, with the device and user ids.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests
{
    public class RemoveBoatProfileRequest
    {
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public string BoatProfileId { get; set; }
    }
}
