using System;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
    /// Data model for translated decode fault response
    /// </summary>
    public class UniversalFaultDecoded
    {

        /// <summary>
        /// Holds the fault text from the decode response, without the numeric ids.
        /// </summary>
        public String FaultType { get; set; }
        public string FailureType { get; set; }
        public String Action { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
    }

}
