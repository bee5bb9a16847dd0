/*
 * Requests that push engine data. A sync sends engine profiles for many boats. The runtime and
 * update forms target one boat by BoatProfileId, with per-engine hours or full engine records.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Engine.Requests
{
	public class SyncEnginesRequest
	{
		public SyncEnginesRequest()
		{
			EngineProfiles = new List<EngineProfile>();
		}
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public List<EngineProfile> EngineProfiles { get; set; }
	}

	public class UpdateEngineRuntimeRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public string BoatProfileId { get; set; }
		public List<EngineRuntimeData> Data { get; set; }
	}

	/// <summary>
	/// Identifies the engine by its integer EngineId and gives its hours as a double.
	/// </summary>
	public class EngineRuntimeData
	{
		public int EngineId { get; set; }
		public double Hours { get; set; }
	}

	public class UpdateEnginesRequest
	{
		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public string BoatProfileId { get; set; }
		public List<EngineViewModel> Data { get; set; }
	}
}
