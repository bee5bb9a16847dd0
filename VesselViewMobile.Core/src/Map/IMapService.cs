/*
 * Declares map state, which is a settable center and current position. For each kind of place, it
 * also declares panning to that place and refreshing its pins at a location.
 */
using System.Threading.Tasks;
using TK.CustomMap;

namespace VesselViewMobile.Core.Map
{
  public interface IMapService
  {
    Position MapCenter { get; set; }
    Position CurrentPosition { get; set; }
    bool IsGooglePlayServicesInstalled { get; }
    Task MapPanDealer(Position location);
    Task MapPanMarina(Position location);
    Task MapPanGas(Position location);
    Task MapPanBait(Position location);
    Task MapPanRestaurant(Position location);
    Task MapPanBar(Position location);
    void RefreshPOI(POIType type, Position location, bool showPins);
    Task PinGetDetails(GoogleSourcedPin pin);
  }

  /// <summary>
  /// Capitalized names are aliases, so Fuel equals gas_station. weather has no alias and no pan
  /// method.
  /// </summary>
  public enum POIType
  {
    dealer, marina, gas_station, bait, restaurant, bar, weather,
    Dealer = dealer, Marina = marina, Fuel = gas_station, Bait = bait, Restaurant = restaurant, Bar = bar
  }
}
