/*
 * Sync request carrying a user's moments from a device, with one typed list for each of the six
 * moment kinds instead of a single shared list.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Moment.Requests
{
	public class SyncMomentsRequest
	{
		public SyncMomentsRequest()
		{
			// All six lists start empty, so a kind with no moments holds an empty list instead of
			// null.
			FishMoments = new List<FishMomentViewModel>();
			GeoMoments = new List<GeoMomentViewModel>();
			HazardMoments = new List<HazardMomentViewModel>();
			PhotoMoments = new List<PhotoMomentViewModel>();
			SpeedMoments = new List<SpeedMomentViewModel>();
			FuelMoments = new List<FuelMomentViewModel>();
		}

		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public List<FishMomentViewModel> FishMoments { get; set; }
		public List<GeoMomentViewModel> GeoMoments { get; set; }
		public List<HazardMomentViewModel> HazardMoments { get; set; }
		public List<PhotoMomentViewModel> PhotoMoments { get; set; }
		public List<SpeedMomentViewModel> SpeedMoments { get; set; }
		public List<FuelMomentViewModel> FuelMoments { get; set; }
	}
}
