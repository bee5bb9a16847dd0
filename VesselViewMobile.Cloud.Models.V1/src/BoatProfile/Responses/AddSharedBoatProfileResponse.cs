/*
 * Returns the full BoatProfileViewModel of the profile added by share code.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Responses
{
    public class AddSharedBoatProfileResponse
    {
        public BoatProfileViewModel Data { get; set; }
    }
}
