/*
 * Public static fields holding the degrees-to-radians factor, the equatorial Earth radius in
 * kilometres and miles, and feet per mile.
 */
using TK.CustomMap;

namespace VesselViewMobile.Core.Location
{
    public static class DistanceHelper
    {
        public static double DEGREES_IN_RADIANS = 0.017453292519943295;
        public static double EQUATORIAL_EARTH_RADIUS_KM= 6378.1370;
        public static double EQUATORIAL_EARTH_RADIUS_MI = 3963.19;
        public static double FEET_IN_MILE = 5280;
    }
}
