/*
 * Returns a user's preferred dealers; the constructor creates the list empty.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer.Responses
{
	public class UserPreferredDealersResponse
	{
		public UserPreferredDealersResponse()
		{
			PreferredDealers = new List<PreferredDealerViewModel>();
		}
		public string UserId { get; set; }
		public List<PreferredDealerViewModel> PreferredDealers { get; set; }
	}
}
