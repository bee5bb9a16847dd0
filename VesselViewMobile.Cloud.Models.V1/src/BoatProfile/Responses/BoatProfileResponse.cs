/*
 * Wraps one BoatProfileViewModel in Data as a single-profile response.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Responses
{
    public class BoatProfileResponse
    {
        public BoatProfileViewModel Data { get; set; }
    }
}
