/*
 * SmartCraftDataItem is the typed form that DataHelper builds from a raw item. Min, Max and Gain
 * remain 0 when the source held "-". EnumDictionary maps raw integer values to names. Bits lists
 * named bit fields within a value.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VesselViewMobile.Core.DeviceData.Models
{
    public class SmartCraftDataItem
    {
        public uint UniversalId { get; set; }
        public string Name { get; set; }
        public DataItemType Type { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Gain { get; set; }
        public string Units { get; set; }
        public Dictionary<int, string> EnumDictionary { get; set; }
        public List<DataItemBits> Bits { get; set; }
        public string Group { get; set; }
        public string DataItemSource { get; set; }
        public ReadWrite ReadWrite { get; set; }
        public List<DataItemAccessPoint> AccessPoint { get; set; }
        public string AccessType { get; set; }
    }

    /// <summary>
    /// Value type naming a bit field by its start bit and bit length; DataHelper fills it from
    /// "start-length:name" text.
    /// </summary>
    public struct DataItemBits
    {
        public uint StartBit;
        public uint BitLength;
        public string Name;

        public DataItemBits ( uint startBit, uint bitLength, string name)
        {
            StartBit = startBit;
            BitLength = bitLength;
            Name = name;
        }
    }
}
