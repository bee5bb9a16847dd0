// Stand-in for TK.CustomMap's Position, Distance and MapSpan: coordinates, lengths and the visible region of the map.
using System;

namespace TK.CustomMap
{
    public struct Position : IEquatable<Position>
    {
        const double EarthRadiusKilometers = 6371.0088;
        const double KilometersPerMile = 1.609344;

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// Great-circle (haversine) distance on the mean Earth radius, in miles or else kilometers.
        /// </summary>
        public double DistanceTo(Position other, bool inMiles)
        {
            double toRadians = Math.PI / 180;
            double dLat = (other.Latitude - Latitude) * toRadians;
            double dLon = (other.Longitude - Longitude) * toRadians;
            double a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(Latitude * toRadians) * Math.Cos(other.Latitude * toRadians) * Math.Pow(Math.Sin(dLon / 2), 2);
            double kilometers = EarthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return inMiles ? kilometers / KilometersPerMile : kilometers;
        }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    /// <summary>
    /// Only miles are offered here, while the library's Distance also gives meters and kilometers
    /// and can be built from them.
    /// </summary>
    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        readonly double _meters;

        internal Distance(double meters)
        {
            _meters = meters;
        }

        public double Miles => _meters / MetersPerMile;

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    /// <summary>
    /// A region of the map: its center and the radius shown around it.
    /// </summary>
    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }
}
