/*
 * Carries the outcome of a cloud call as a success flag, an HTTP status code and a message, all
 * set once by the constructor because the setters are private.
 */
using System.Net;

namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
    /// Response object from calls to the cloud service
    /// </summary>
    public class CloudResponse
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }


        public CloudResponse(bool success, HttpStatusCode statusCode, string message)
        {
            Success = success;
            StatusCode = statusCode;
            Message = message;
        }
    }
}
