/*
 * Request body that wraps one ApplicationConnectionViewModel in its Data property.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.ApplicationConnection.Requests
{
    public class AddApplicationConnectionRequest
    {
        public ApplicationConnectionViewModel Data { get; set; }
    }
}
