/*
 * Classes that the weather API's JSON deserializes into. Property names match its keys and values
 * stay strings, so callers parse them themselves.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Core.Weather.Models
{
    /// <summary>
    /// The weather API's current observation; every value arrives as text.
    /// </summary>
    public class CurrentCondition
    {
        public string localObsDateTime { get; set; }
        public string temp_C { get; set; }
        public string temp_F { get; set; }
        public string weatherCode { get; set; }
        public string windspeedMiles { get; set; }
        public string windspeedKmph { get; set; }
        public string winddirDegree { get; set; }
        public string winddir16Point { get; set; }
        public string pressure { get; set; }
        public string isdaytime { get; set; }
    }

    /// <summary>
    /// Each part of the area arrives as a list of entries, not as a single value.
    /// </summary>
    public class NearestArea
    {
        public List<AreaName> areaName { get; set; }
        public List<Country> country { get; set; }
        public List<Region> region { get; set; }
    }

    /// <summary>
    /// Sunrise and sunset stay as the API's text, with no parsing to times.
    /// </summary>
    public class Astronomy
    {
        public string sunrise { get; set; }
        public string sunset { get; set; }
    }

    /// <summary>
    /// One day of the forecast.
    /// </summary>
    public class Weather
    {
        /// <summary>
        /// Sunrise and sunset come in a list inside each forecast day.
        /// </summary>
        public List<Astronomy> astronomy { get; set; }
    }
}
