/*
 * Change-log check request carrying user, device, a description and a string timestamp.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.UserChangeLogs.Requests
{
	public class UserChangeLogSyncCheckRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public string Description { get; set; }
		public string Timestamp { get; set; }
	}
}
