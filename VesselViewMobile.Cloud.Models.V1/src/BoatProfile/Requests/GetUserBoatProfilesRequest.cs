/*
 * Carries only the user id whose boat profiles are requested.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests
{
    public class GetUserBoatProfilesRequest
    {
        public string UserId { get; set; }
    }
}
