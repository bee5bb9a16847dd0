/*
 * Map pin for a place with a PlaceId; two such pins are equal when their Id values match.
 */
using Xamarin.Forms;

namespace VesselViewMobile.Core.Map
{
    public class GoogleSourcedPin : PoiPinWithPhone
    {
        public string PlaceId { get; set; }

        public override bool Equals(object obj)
        {
            if(!(obj is GoogleSourcedPin)) return false;
            return ((GoogleSourcedPin)obj).Id == Id;
        }
    }
}
