/*
 * Holds one channel's samples in three parallel lists: raw strings, raw doubles and converted
 * values. The constructor creates all three empty, so callers can append at once. ToString formats
 * them for logs.
 */
using System.Collections.Generic;
using System.Text;

namespace VesselViewMobile.Core.Engine.Models
{
    public class ChannelData
    {
        public uint ChannelID { get; set; }
        public List<string> RawDataString { get; set; }
        public List<double> RawDataDouble { get; set; }
        public List<double> ConvertedData { get; set; }

        public ChannelData()
        {
            RawDataString = new List<string>();
            RawDataDouble = new List<double>();
            ConvertedData = new List<double>();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"ChannelID:{ChannelID}");
            var s = "";
            // Values are joined with no separator, so samples 1 and 23 print as 123.
            foreach (var i in RawDataString) s += i;
            sb.AppendLine($"RawStringData:[{s}]");

            var d = "";
            foreach (var i in RawDataDouble) d += i;
            sb.AppendLine($"RawDoubleData:[{d}]");

            var c = "";
            foreach (var i in ConvertedData) c += i;
            sb.AppendLine($"RawConvertedData:[{c}]");

            return sb.ToString();
        }
    }
}
