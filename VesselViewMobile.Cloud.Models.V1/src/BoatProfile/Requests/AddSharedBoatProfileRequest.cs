/*
 * Adds a boat profile for a user by ShareCode alone, sending no profile data.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests
{
    public class AddSharedBoatProfileRequest
    {
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public string ShareCode { get; set; }
    }
}
