/*
 * Fault requests: one adds or updates a single fault for a given boat, and the other syncs fault
 * profiles for many boats, with its list created empty.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Faults.Requests
{
	public class AddUpdateFaultRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public string BoatProfileId { get; set; }
		public FaultViewModel Data { get; set; }
	}

	public class SyncFaultsRequest
	{
		public SyncFaultsRequest()
		{
			FaultProfiles = new List<FaultProfile>();
		}
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public List<FaultProfile> FaultProfiles { get; set; }
	}
}
