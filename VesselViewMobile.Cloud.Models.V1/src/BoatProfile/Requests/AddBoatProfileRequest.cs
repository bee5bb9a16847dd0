/*
 * Asks to add one boat profile, giving device and user ids beside its BoatProfileData.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests
{
    public class AddBoatProfileRequest
    {
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public BoatProfileData Data { get; set; }
    }
}
