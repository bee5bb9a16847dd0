/*
 * Request envelopes for day checklists, each carrying user and device ids with a payload. The
 * add/remove and update forms take a single item or checklist, and the sync form takes a list.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.DayChecklist.Requests
{
	public class AddRemoveDayChecklistItemRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public DayChecklistItemViewModel Data { get; set; }
	}

	public class AddRemoveDayChecklistRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public DayChecklistViewModel Data { get; set; }
	}

	public class SyncDayChecklistsRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public List<DayChecklistViewModel> Data { get; set; }
	}

	/// <summary>
	/// Its fields match AddRemoveDayChecklistItemRequest exactly, so only the type tells the two
	/// apart.
	/// </summary>
	public class UpdateDayChecklistItemRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public DayChecklistItemViewModel Data { get; set; }
	}
}
