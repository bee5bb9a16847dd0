/*
 * Response wrapping a single user profile view model in Data.
 */
using VesselViewMobile.Cloud.Models.V1.Models.UserProfile;

namespace VesselViewMobile.Cloud.Models.V1.Models.UserProfile.Responses
{
	public class UserProfileResponse
	{
		public UserProfileViewModel Data { get; set; }
	}
}
