namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
    /// Body of a failed service call.
    /// </summary>
    public class ErrorResponse
    {
        public string Message { get; set; }
    }
}
