/*
 * Describes one engine data value by name and id, with a gain and separate standard and metric
 * conversion factors.
 */
namespace VesselViewMobile.Core.DeviceData.Models
{
    public class EngineDataItem
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public float Gain { get; set; }
        public double StandardConversion { get; set; }
        public double MetricConversion { get; set; }
    }
}
