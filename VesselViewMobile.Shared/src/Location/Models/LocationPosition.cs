using System;

namespace VesselViewMobile.Shared.Location.Models
{
    /// <summary>
    /// One location fix as the phone reports it; Speed is in metres per second.
    /// </summary>
    public class LocationPosition
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
    }
}
