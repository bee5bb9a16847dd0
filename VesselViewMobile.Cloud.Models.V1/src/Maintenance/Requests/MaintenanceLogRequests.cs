/*
 * Maintenance requests at three scopes: one entry for one boat, a list of entries pushed for one
 * boat, and a sync of profiles for many boats.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Maintenance.Requests
{
	public class AddRemoveUpdateMaintenanceRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public string BoatProfileId { get; set; }
		public MaintenanceLogEntryViewModel Data { get; set; }
	}

	public class PushMaintenanceLogsRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public string BoatProfileId { get; set; }
		public List<MaintenanceLogEntryViewModel> Data { get; set; }
	}

	public class SyncMaintenanceLogsRequest
	{
		/// <summary>
		/// Only the sync request initializes its list; the other two leave Data null until
		/// assigned.
		/// </summary>
		public SyncMaintenanceLogsRequest()
		{
			MaintenanceProfiles = new List<MaintenanceProfile>();
		}
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public List<MaintenanceProfile> MaintenanceProfiles { get; set; }
	}
}
