/*
 * Reports how the user acted on a push notification. It first records an App Center event through
 * MetricsManager, then posts a PushNotificationResult as JSON with Flurl, using the API key as an
 * OAuth bearer token. The base address is read once, when the type is initialized, from the
 * VVM_PUSH_RESULTS_URL environment variable, with a built-in default.
 */
using Flurl.Http;
using System.Threading.Tasks;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;

namespace VesselViewMobile.Core.AppCenter
{
    public static class PushManager
    {
        private static readonly string PUSH_RESULTS_URL = System.Environment.GetEnvironmentVariable("VVM_PUSH_RESULTS_URL") ?? "https://push-service.example";

        public static async Task SendPushNotificationResult(string pushId, string campaign, string result, string deviceId, string apiKey)
        {
            int intPushId;
            // TryParse leaves 0 on failure, so null, empty, non-numeric and "0" ids all return at
            // once with nothing tracked or sent, while "42" goes on.
            int.TryParse(pushId, out intPushId);

            if (intPushId == 0)
                return;

            try
            {
                // The event is tracked before the POST, so it is recorded even when the request
                // later fails.
                MetricsManager.TrackEvent(eEventCategory.Push, "Push Notification Result", new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Campaign", campaign },
                    { "Result", result },
                });

                var test = new VesselViewMobile.Core.Cloud.Models.PushNotificationResult
                {
                    PushNotificationId = intPushId,
                    Campaign = campaign,
                    DeviceId = deviceId,
                    Result = result,
                    Timestamp = System.DateTime.Now.ToUniversalTime()
                };

                await (PUSH_RESULTS_URL + "/PushNotificationService/v1/Results")
                    .WithOAuthBearerToken(apiKey.Trim())
                    .PostJsonAsync(test);
            }
            catch (FlurlHttpTimeoutException)
            {
                // Only Flurl errors are caught and logged. The timeout handler comes first because
                // it is the more specific type.
                SystemLog.Instance.Error($"CloudService.SendPushNotificationResult msg: Request Timeout");
            }
            catch (FlurlHttpException ex)
            {
                SystemLog.Instance.Error($"CloudService.SendPushNotificationResult msg: {ex.Message}");
            }
        }
    }
}
