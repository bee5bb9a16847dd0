/*
 * Holds the list of engine data items, starting as an empty list so it is never null after
 * construction.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Core.DeviceData.Models
{
    public class SmartcraftProfile
	{
		public List<EngineDataItem> Vardecs { get; set; }

		public SmartcraftProfile()
		{
			Vardecs = new List<EngineDataItem>();
		}
	}
}
