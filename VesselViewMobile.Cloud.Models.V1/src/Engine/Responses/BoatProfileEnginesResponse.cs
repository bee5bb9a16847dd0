/*
 * Returns one boat profile's engines; the constructor starts the list empty.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Engine.Responses
{
	public class BoatProfileEnginesResponse
	{
		public BoatProfileEnginesResponse()
		{
			Engines = new List<EngineViewModel>();
		}

		public string BoatProfileId { get; set; }
		public List<EngineViewModel> Engines { get; set; }
	}
}
