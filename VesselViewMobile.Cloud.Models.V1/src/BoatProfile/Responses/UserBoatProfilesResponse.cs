/*
 * Pairs a user id with a list of boat profiles, each given as a BoatProfileViewModel.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Responses
{
    public class UserBoatProfilesResponse
    {
        public string UserId { get; set; }
        public List<BoatProfileViewModel> BoatProfiles { get; set; }
    }
}
