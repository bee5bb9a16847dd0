namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
    /// Cloud service response for /authenticate endpoint
    /// </summary>
    public class AuthenticateResponse
    {
        /// <summary>
        /// Only the Uuid field of the authenticate reply is mapped, and any other fields are
        /// dropped.
        /// </summary>
        public string Uuid { get; set; }
    }
}
