/*
 * Dealer requests tagged with device and user ids: one carries a single dealer to add or remove,
 * the other a list to sync.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer.Requests
{
	public class AddRemovePreferredDealerRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public PreferredDealerViewModel Data { get; set; }
	}

	public class SyncPreferredDealersRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public List<PreferredDealerViewModel> Data { get; set; }
	}
}
