/*
 * Extends the decoded fault's five texts (fault type, failure type, action, short and long
 * description) with a matching description string for each.
 */
namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
    /// Decoded fault with additional description texts
    /// </summary>
    public class LegacyFaultDecoded : UniversalFaultDecoded
    {
        public string FaultTypeDescription { get; set; }
        public string FailureTypeDescription { get; set; }
        public string ActionDescription { get; set; }
        public string ShortDescriptionDescription { get; set; }
        public string LongDescriptionDescription { get; set; }
    }
}
