namespace VesselViewMobile.Shared.Data.Models
{
    /// <summary>
    /// One data item definition as text, before Core's DataHelper turns it into a typed
    /// SmartCraftDataItem. DataHelper walks these properties by name: each one must either have a
    /// branch there or a string property of the same name on SmartCraftDataItem.
    /// </summary>
    public class UDISmartCraftDataItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Min, Max and Gain are numbers in invariant culture, or "-" for none.
        /// </summary>
        public string Min { get; set; }
        public string Max { get; set; }
        public string Gain { get; set; }
        public string Units { get; set; }

        /// <summary>
        /// Value names, e.g. "{0:Off, 1:On}".
        /// </summary>
        public string Enum { get; set; }

        /// <summary>
        /// Bit fields, e.g. "{0-4:Mode}".
        /// </summary>
        public string Bits { get; set; }
        public string Group { get; set; }
        public string DataItemSource { get; set; }
        public string ReadWrite { get; set; }

        /// <summary>
        /// Comma-separated access point names.
        /// </summary>
        public string AccessPoint { get; set; }
        public string AccessType { get; set; }
    }
}
