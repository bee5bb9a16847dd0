/*
 * Pairs one POI type with the list of map pins for that type.
 */
using System.Collections.Generic;

using TK.CustomMap;

namespace VesselViewMobile.Core.Map
{
    public class POIDATA
    {
        public POIType PoIType { get; set; }
        public List<TKCustomMapPin> PoIs { get; set; }
    }
}
