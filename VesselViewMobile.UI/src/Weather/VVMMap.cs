using TK.CustomMap;

namespace VesselViewMobile.UI.Features.Weather
{
    /// <summary>
    /// The app's map control (the main map tab), opened on the given region.
    /// </summary>
    public class VVMMap : TKCustomMap
    {
        public VVMMap(MapSpan region) : base(region)
        {
        }
    }
}
