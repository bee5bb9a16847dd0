/*
 * Holds the string names shared by location code. Some are MessagingCenter message names, such as
 * GEOLOCATION_UPDATED, which FuelService subscribes to. The rest are keys for peak speed, average
 * speed, averaging points and fuel distance values.
 */
namespace VesselViewMobile.Core.Location.Models
{
    public static class LocationConstants
    {
        public static string GEOLOCATION_UPDATED = "LocationUpdate";
        public static string GEOLOCATION_SHORT_DISTANCE_UPDATED = "ShortDistanceUpdate";
        public static string GEOLOCATION_MEDIUM_DISTANCE_UPDATED = "MediumDistanceUpdate";
        public static string GEOLOCATION_LONG_DISTANCE_UPDATED = "LongDistanceUpdate";

        public static string PEAK_SPEED_APP_KEY = "PeakSpeed";
        public static string AVG_SPEED_APP_KEY = "AverageSpeed";
        public static string AVG_POINTS_APP_KEY = "AveragePoints";
        public static string TOTAL_FUEL_DISTANCE_MI = "TotalFuelDistanceMI";
    }
}
