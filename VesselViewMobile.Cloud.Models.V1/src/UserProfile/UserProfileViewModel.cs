/*
 * Two user profile shapes: the data form sent by AddUserProfileRequest, and the view model
 * returned by UserProfileResponse. Both hold user id, provider, email, names, a SpamMe flag and a
 * long stamp. The view model also adds a DateTime CreatedDate.
 */
using System;

namespace VesselViewMobile.Cloud.Models.V1.Models.UserProfile
{
	public class UserProfileData
	{
		public string UserId { get; set; }
		public string Provider { get; set; }
		public string Email { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public bool SpamMe { get; set; }

		public long LastModifiedDate { get; set; }
	}

	public class UserProfileViewModel
	{
		public string UserId { get; set; }
		public string Provider { get; set; }
		public string Email { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public bool SpamMe { get; set; }
		public DateTime CreatedDate { get; set; }
		public long LastModifiedDate { get; set; }
	}
}
