/*
 * Sends a list of BoatProfileData for one user in a single call. The caller is named by Device and
 * OS strings instead of the DeviceId used by the other requests.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests
{
    using System.Collections.Generic;

    public class SyncBoatProfilesRequest
    {
        public string Device { get; set; }
        public string OS { get; set; }
        public string UserId { get; set; }
        public List<BoatProfileData> Data { get; set; }
    }
}
