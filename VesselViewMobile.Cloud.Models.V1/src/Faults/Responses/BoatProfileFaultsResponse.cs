/*
 * Returns one boat profile's faults; the constructor starts the list empty.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Faults.Responses
{
	public class BoatProfileFaultsResponse
	{
		public BoatProfileFaultsResponse()
		{
			this.Faults = new List<FaultViewModel>();
		}
		public string BoatProfileId { get; set; }
		public List<FaultViewModel> Faults { get; set; }
	}
}
