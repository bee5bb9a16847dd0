/*
 * Turns sharing of one boat profile on or off through IsShared, the flag BoatProfileViewModel
 * reports back.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests
{
    public class SetProfileSharedRequest
    {
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public string BoatProfileId { get; set; }
        public bool IsShared { get; set; }
    }
}
