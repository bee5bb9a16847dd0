// Stand-in for TK.CustomMap.Overlays: the shapes and routes the map can show.
namespace TK.CustomMap.Overlays
{
    public class TKCircle
    {
        public Position Center { get; set; }

        /// <summary>
        /// In meters.
        /// </summary>
        public double Radius { get; set; }
    }

    public class TKPolyline
    {
    }

    public class TKPolygon
    {
    }

    public class TKRoute
    {
        public Position Source { get; set; }

        public Position Destination { get; set; }

        /// <summary>
        /// The region that shows both ends: centered between them, with half their distance as radius.
        /// </summary>
        public MapSpan Bounds
        {
            get
            {
                var center = new Position((Source.Latitude + Destination.Latitude) / 2, (Source.Longitude + Destination.Longitude) / 2);
                return MapSpan.FromCenterAndRadius(center, Distance.FromMiles(Source.DistanceTo(Destination, true) / 2));
            }
        }
    }
}
