/*
 * Returns a single string in Data rather than a full profile view model.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Responses
{
    public class AddBoatProfileResponse
    {
        public string Data { get; set; }
    }
}
