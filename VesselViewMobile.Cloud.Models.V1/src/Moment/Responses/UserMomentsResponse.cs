/*
 * Response returning a user's moments in the same six typed lists as the sync request, without a
 * device id.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Moment.Responses
{
	public class UserMomentsResponse
	{
		public UserMomentsResponse()
		{
			// Each list starts empty and stays that way for a kind with no moments, unless it is
			// replaced.
			FishMoments = new List<FishMomentViewModel>();
			GeoMoments = new List<GeoMomentViewModel>();
			HazardMoments = new List<HazardMomentViewModel>();
			PhotoMoments = new List<PhotoMomentViewModel>();
			SpeedMoments = new List<SpeedMomentViewModel>();
			FuelMoments = new List<FuelMomentViewModel>();
		}

		public string UserId { get; set; }
		public List<FishMomentViewModel> FishMoments { get; set; }
		public List<GeoMomentViewModel> GeoMoments { get; set; }
		public List<HazardMomentViewModel> HazardMoments { get; set; }
		public List<PhotoMomentViewModel> PhotoMoments { get; set; }
		public List<SpeedMomentViewModel> SpeedMoments { get; set; }
		public List<FuelMomentViewModel> FuelMoments { get; set; }
	}
}
