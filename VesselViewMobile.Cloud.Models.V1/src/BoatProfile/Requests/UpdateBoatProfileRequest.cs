/*
 * Sends new BoatProfileData for a profile. BoatProfileData has no id of its own, so the target
 * profile comes only from BoatProfileId.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests
{
    public class UpdateBoatProfileRequest
    {
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public string BoatProfileId { get; set; }
        public BoatProfileData Data { get; set; }
    }
}
