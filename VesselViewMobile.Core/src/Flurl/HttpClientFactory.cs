/*
 * Supplies Flurl with HttpClientHandlers whose server-certificate check accepts a connection only
 * when the platform reports no SSL policy errors. On any error it logs the failure, records a
 * Security metrics event and refuses the connection.
 */
using Flurl.Http.Configuration;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;

namespace VesselViewMobile.Core.Flurl
{
    public class HttpClientFactory : DefaultHttpClientFactory
    {
        public override HttpMessageHandler CreateMessageHandler()
        {
            return new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) =>
                {
                    if(policyErrors == SslPolicyErrors.None)
                    {
                        return true;
                    }
                    else
                    {
                        // Only the fact of failure is logged; neither the policy errors nor the
                        // certificate are included.
                        SystemLog.Instance.Error($"SSL CERT VALIDATION FAIL");
                        MetricsManager.TrackEvent(eEventCategory.Security, "SSL CERT VALIDATION FAIL", null);
                        return false;
                    }
                }
            };
        }
    }
}
