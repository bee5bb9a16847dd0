/*
 * Requests asking whether a sync is needed, one for a set of boat profile ids and one for a user
 * and device. Both carry their time as a string.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.Sync.Requests
{
	public class BoatProfilesSyncCheckRequest
	{
		public System.Collections.Generic.List<string> BoatProfiles { get; set; }
		public string LastSyncDate { get; set; }
	}

	public class SyncCheckRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public string Timestamp { get; set; }
	}
}
