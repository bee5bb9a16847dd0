using System;
using Newtonsoft.Json;

namespace VesselViewMobile.Core.Cloud.Models
{
    [JsonObject]
    public class GeoJsonPosition
    {
        public string Type { get; set; }

        /// <summary>
        /// GeoJSON order is longitude first. For example, lat 42.1 and lon -87.9 is stored as
        /// [-87.9, 42.1].
        /// </summary>
        public double[] Coordinates { get; set; }   //GeoJson format lon, lat

        /// <summary>
        /// Latitude property is used to associate the model value to View,
        /// use the 2nd element of Coordinates
        /// </summary>
        /// <value>The latitude.</value>
        [JsonIgnore]
        public double Latitude
        {
            get
            {
                double latitude = 0.0;

                // Anything but exactly two elements, including null, yields 0.0. That value cannot
                // be told apart from a real point on the equator or the meridian.
                if (Coordinates?.Length == 2)
                {
                    latitude = Coordinates[1];
                }

                return latitude;
            }
        }

        /// <summary>
        /// Longitude property is used to associate the model value to View,
        /// use the 1st element of Coordinates
        /// </summary>
        /// <value>The longitude.</value>
        [JsonIgnore]
        public double Longitude
        {
            get
            {
                double longitude = 0.0;

                if (Coordinates?.Length == 2)
                {
                    longitude = Coordinates[0];
                }

                return longitude;
            }
        }

        /// <summary>
        /// Used by deserialization, which leaves Type and Coordinates null until the payload fills
        /// them.
        /// </summary>
        public GeoJsonPosition()
        {
        }

        public GeoJsonPosition(double latitude, double longitude)
        {
            Type = "Point";
            // Arguments are latitude then longitude, but the array is stored swapped.
            Coordinates = new double[2] { longitude, latitude };
        }

    }
}
