/*
 * Request adding a user profile from a device, with a DateTime last sync date.
 */
using System;

namespace VesselViewMobile.Cloud.Models.V1.Models.UserProfile.Requests
{
	public class AddUserProfileRequest
	{
		public string DeviceId { get; set; }
		public UserProfileData Data { get; set; }
		public DateTime LastSyncDate { get; set; }
	}
}
