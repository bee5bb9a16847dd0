/*
 * Carries a batch of map pins with a POIType and a show flag. The parameterless constructor gives
 * an empty list, hidden, with Type left at its default value.
 */
using System.Collections.Generic;
using TK.CustomMap;

namespace VesselViewMobile.Core.Map.Models
{
    public class PinCollectionUpdate
    {
        public List<TKCustomMapPin> Pins;
        public bool ShowPins;
        public POIType Type;

        public PinCollectionUpdate()
        {
            Pins = new List<TKCustomMapPin>();
            ShowPins = false;
        }

        public PinCollectionUpdate(List<TKCustomMapPin> pins, POIType type, bool showPins)
        {
            // Copies the given list, so later changes to the caller's list do not affect this
            // update; a null list throws.
            Pins = new List<TKCustomMapPin>(pins);
            Type = type;
            ShowPins = showPins;
        }
    }
}
