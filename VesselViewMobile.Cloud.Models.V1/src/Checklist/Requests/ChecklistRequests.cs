/*
 * Request envelopes for checklist changes, each tagging its payload with the sending device and
 * user. The add/remove forms carry one item or one checklist, and the sync form carries a whole
 * list.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Checklist.Requests
{
	public class AddRemoveChecklistItemRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public ChecklistItemViewModel Data { get; set; }
	}

	public class AddRemoveChecklistRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public ChecklistViewModel Data { get; set; }
	}

	public class SyncChecklistsRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		/// <summary>
		/// There is no constructor, so Data stays null until assigned.
		/// </summary>
		public List<ChecklistViewModel> Data { get; set; }
	}
}
