/*
 * Request body that wraps one ApplicationStartViewModel in its Data property.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.ApplicationStart.Requests
{
    public class AddApplicationStartRequest
    {
        public ApplicationStartViewModel Data { get; set; }
    }
}
