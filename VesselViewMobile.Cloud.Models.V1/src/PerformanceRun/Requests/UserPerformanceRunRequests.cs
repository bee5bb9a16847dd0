/*
 * Requests sending performance runs. The add form takes one run and relies on the run's own
 * UserId, and the sync form takes a list.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun.Requests
{
	public class AddPerformanceRunRequest
	{
		public string DeviceId { get; set; }
		public PerformanceRunViewModel Data { get; set; }
	}

	public class SyncPerformanceRunsRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public List<PerformanceRunViewModel> Data { get; set; }
	}
}
