/*
 * Returns the maintenance log entries of one boat profile. The constructor creates the list empty,
 * so callers can add entries directly.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Maintenance.Responses
{
	public class BoatProfileMaintenanceLogsResponse
	{
		public BoatProfileMaintenanceLogsResponse()
		{
			MaintenanceLogs = new List<MaintenanceLogEntryViewModel>();
		}
		public string BoatProfileId { get; set; }
		public List<MaintenanceLogEntryViewModel> MaintenanceLogs { get; set; }
	}
}
