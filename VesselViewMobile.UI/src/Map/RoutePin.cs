/*
 * Custom map pin that holds a route and an IsSource flag.
 */
using TK.CustomMap;
using TK.CustomMap.Overlays;

namespace VesselViewMobile.UI.Features.Map
{
	public class RoutePin : TKCustomMapPin
	{
		public bool IsSource { get; set; }

		public TKRoute Route { get; set; }
	}
}
