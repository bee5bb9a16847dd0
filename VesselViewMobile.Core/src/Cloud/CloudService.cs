/*
 * Gives the app one object for its cloud calls: sign-in and user profile, dealer and geocoding
 * lookups, engine and fault queries, two-way sync of local records, update checks and push
 * registration. Authenticated calls first get a bearer token through GetAccessToken. That method
 * signs in silently and replaces the shared _userContext, so IsUserAuthenticated and UserId follow
 * the latest sign-in, and UserId falls back to the id stored under CLOUD_USERID_KEY. Caught
 * failures are logged and turned into empty or null results, and the sync methods also send a
 * per-type error message through MessagingCenter. Boat profile sync writes cloud ids back to local
 * records, and the engine, maintenance and fault syncs group their data by those ids. Push
 * registration keeps its token, platform, location, engine serials and last result in
 * SecureStorage so CheckPushToken can decide when to register again.
 */
using Flurl;
using Flurl.Http;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using GenericDataAccess.Dealer;
using GenericDataAccess.Faults;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using MigraDocCore.DocumentObjectModel;
using Newtonsoft.Json;
using Plugin.Connectivity;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TK.CustomMap;
using VesselViewMobile.Cloud.Models.V1.Models.ApplicationConnection;
using VesselViewMobile.Cloud.Models.V1.Models.ApplicationConnection.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.ApplicationStart;
using VesselViewMobile.Cloud.Models.V1.Models.ApplicationStart.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Configuration;
using VesselViewMobile.Cloud.Models.V1.Models.Configuration.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Device.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Engine;
using VesselViewMobile.Cloud.Models.V1.Models.Engine.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Faults;
using VesselViewMobile.Cloud.Models.V1.Models.Faults.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Moment;
using VesselViewMobile.Cloud.Models.V1.Models.Moment.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Moment.Responses;
using VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun;
using VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer;
using VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Sync.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.Sync.Responses;
using VesselViewMobile.Cloud.Models.V1.Models.Updates.Responses;
using VesselViewMobile.Cloud.Models.V1.Models.UserProfile;
using VesselViewMobile.Cloud.Models.V1.Models.UserProfile.Requests;
using VesselViewMobile.Cloud.Models.V1.Models.UserProfile.Responses;
using VesselViewMobile.Cloud.V1.Mappers;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Auth;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Push;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared.Device;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(VesselViewMobile.Core.Cloud.CloudService))]

namespace VesselViewMobile.Core.Cloud
{
    /// <summary>
    /// DependencyService creates the instance named in the assembly attribute through the
    /// parameterless constructor. Preserve with AllMembers keeps the Xamarin linker from stripping
    /// members that are reached only through the interfaces or by reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CloudService : ICloudService, ISyncErrorSender
    {
        /// <summary>
        /// Local repository and key-value property store; the signed-in cloud user id is kept here,
        /// and boat profiles, maintenance entries, faults and fuel moments are read from it.
        /// </summary>
        private readonly IRepositoryHelper _helper;
        /// <summary>
        /// Source of the current position reported by SendApplicationStart and
        /// SendApplicationConnection.
        /// </summary>
        private readonly ILocationService _location;
        /// <summary>
        /// Supplies the current boat profile read by GetEngineMessageData.
        /// </summary>
        private readonly IProfileService _profile;
        /// <summary>
        /// Performs interactive and silent sign-in, sign-out and password reset; each result it
        /// returns is stored in _userContext.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Property key under which UpdateUserInfo stores the signed-in user id and LogOut stores
        /// an empty string; UserId reads it when the current context has no identifier.
        /// </summary>
        private const string CLOUD_USERID_KEY = "CloudUserID";
        /// <summary>
        /// Id taken from IDeviceInfo, sent as DeviceId in sync, app start and connection requests
        /// and as SerialNumber in SendDeviceInfo.
        /// </summary>
        private string _deviceId;
        /// <summary>
        /// Result of the last sign-in, silent sign-in, reset or sign-out. It starts as a new
        /// UserContext and is replaced by every GetAccessToken call, so IsUserAuthenticated read
        /// after a token fetch reflects that silent sign-in.
        /// </summary>
        private UserContext _userContext;
        /// <summary>
        /// Status value that GetLocationFromQuery compares with the upper-cased response status to
        /// return null when nothing matched.
        /// </summary>
        private const string ZERO_RESULTS = "ZERO_RESULTS";
        /// <summary>
        /// Read once when the type is initialised: an environment variable can override the host,
        /// and the path ends in address= so the encoded query and then the key fragment are
        /// appended directly.
        /// </summary>
        private static readonly string GOOGLE_API_URL = (Environment.GetEnvironmentVariable("VVM_GOOGLE_API_URL") ?? "https://maps.googleapis.com") + "/maps/api/geocode/json?address=";
        /// <summary>
        /// Whole query fragment beginning with &amp;key= that GoogleApiKey returns on Android; the
        /// iOS constant below plays the same part on iOS.
        /// </summary>
        private const string GOOGLE_API_KEY_ANDROID = "&key=YOUR_GOOGLE_API_KEY_ANDROID";
        private const string GOOGLE_API_KEY_IOS = "&key=YOUR_GOOGLE_API_KEY_IOS";
        private const string GOOGLE_API_KEY_DEBUG = "&key=YOUR_GOOGLE_API_KEY_DEBUG";
        /// <summary>
        /// Base URL for every cloud service path in this class; an environment variable can
        /// override it, and it is read once at type initialisation.
        /// </summary>
        private static readonly string MERCURY_CLOUD_URL = Environment.GetEnvironmentVariable("VVM_CLOUD_URL") ?? "https://api.cloud.example";
        /// <summary>
        /// Sent as the appSecret field of every registration payload built by RegisterForPush and
        /// UpdatePush.
        /// </summary>
        private const string MERCURY_PUSH_REG_TOKEN = "YOUR_PUSH_REGISTRATION_SECRET";
        /// <summary>
        /// Base URL of the device-registration and read-receipt endpoints, overridable and read
        /// once in the same way as the other URLs.
        /// </summary>
        private static readonly string MERCURY_PUSH_REG_URL = Environment.GetEnvironmentVariable("VVM_PUSH_REG_URL") ?? "https://push-api.example";
        /// <summary>
        /// Value sent as the radius parameter of the dealer search in GetDealers.
        /// </summary>
        private const int MAPPING_RADIUS = 100;
        /// <summary>
        /// Numeric build number placed in the update-check path, giving
        /// /UpdateService/v1/Updates/183; APP_VERSION_TEXT is what AppVersion reports in device,
        /// start and connection requests.
        /// </summary>
        private const int APP_VERSION = 183;
        private const string APP_VERSION_TEXT = "1.13.1.0a";

        /// <summary>
        /// Resolves its collaborators from DependencyService, so those services must be registered
        /// before this service is first resolved. UserProfile starts as an empty object so
        /// UpdateUserProfile can read its email, provider and modified date before any profile has
        /// been loaded.
        /// </summary>
        public CloudService()
        {
            _location = DependencyService.Get<ILocationService>();
            _profile = DependencyService.Get<IProfileService>();
            _helper = DependencyService.Get<IRepositoryHelper>();
            _deviceId = DependencyService.Get<IDeviceInfo>().Id;
            _authenticationService = DependencyService.Get<IAuthenticationService>();
            _userContext = new UserContext();
            UserProfile = new UserProfileData();
        }

        #region ICloudService implementation
        /// <summary>
        /// Only forwards the object unchanged to the authentication service's SetParent.
        /// </summary>
        public void SetParent(object parent)
        {
            _authenticationService.SetParent(parent);
        }

        public string AppVersion { get { return APP_VERSION_TEXT; } }

        /// <summary>
        /// Returns the &amp;key= fragment for iOS or Android; on any other runtime platform it
        /// returns an empty string, so geocoding requests then go out with no key parameter.
        /// </summary>
        public string GoogleApiKey 
        { 
            get 
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS: return GOOGLE_API_KEY_IOS;
                    case Device.Android: return GOOGLE_API_KEY_ANDROID;
                }
                return "";
            } 
        }

        /// <summary>
        /// Returns a pair whose text is success, cancel or error. Offline it fails at once without
        /// calling the authentication service. A sign-in that returns a user loads or creates the
        /// cloud profile through UpdateUserInfo with checkForNewLogin set, so a first login can
        /// open the profile page; each success path ends with SetAuthState and a Login success
        /// event.
        /// </summary>
        public async Task<(bool successful, string errorMessage)> LoginAsync(bool silent = false)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.LaunchLoginAsync: No Internet connection detected.");
                    return (false, "error");
                }
                _userContext = await _authenticationService.SignInAsync(silent);
                if(_userContext != null) await UpdateUserInfo(_userContext, true);
            }
            catch (Exception ex)
            {
                // An exception whose message carries AADB2C90118 is not reported as an error; the
                // password reset flow runs instead, and its result goes through UpdateUserInfo
                // without the new-login check.
                if (ex.Message.Contains("AADB2C90118"))
                {
                    try
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // Race condition with iOS presenting modally again while 1st modal is dismissing
                            await Task.Delay(100);
                        }
                        _userContext = await _authenticationService.ResetPasswordAsync();
                        await UpdateUserInfo(_userContext, false);

                        SetAuthState();
                        MetricsManager.TrackEvent(eEventCategory.Account, "Login", new Dictionary<string, string> { { "Result", "Success" } });
                        return (true, "success");
                    }
                    catch (Exception resetEx)
                    {
                        MetricsManager.TrackEvent(eEventCategory.Account, "Login", new Dictionary<string, string> { { "Result", "Failure" } });
                        // A reset recognised as cancelled, by AADB2C90091 in the message or by the
                        // MSAL cancel code, returns cancel; any other reset failure is logged and
                        // returns error. Both paths record a Login failure event first.
                        if (resetEx.Message.Contains("AADB2C90091") || (resetEx as MsalException)?.ErrorCode == MsalError.AuthenticationCanceledError)
                        {
                            return (false, "cancel");
                        }
                        SystemLog.Instance.Error("CloudService.LaunchLoginAsync-PasswordReset: " + resetEx.Message);
                        return (false, "error");
                    }
                }
                else if (ex is MsalException msalEx && msalEx.ErrorCode == MsalError.AuthenticationCanceledError)
                {
                    // A cancelled sign-in returns cancel without a failure event or crash report,
                    // unlike the general case below.
                    return (false, "cancel");
                }
                else
                {
                    // Any other exception is tracked as a failure, reported to App Center Crashes
                    // and logged before returning error.
                    MetricsManager.TrackEvent(eEventCategory.Account, "Login", new Dictionary<string, string> { { "Result", "Failure" } });
                    Crashes.TrackError(ex);
                    SystemLog.Instance.Error("CloudService.LaunchLoginAsync: " + ex.Message);
                    return (false, "error");
                }
            }
            // Reached after a sign-in that threw nothing; SetAuthState tells subscribers the new
            // IsUserAuthenticated value.
            SetAuthState();
            MetricsManager.TrackEvent(eEventCategory.Account, "Login", new Dictionary<string, string> { { "Result", "Success" } });
            return (true, "success");
        }

        /// <summary>
        /// Decides which profile becomes UserProfile: a new one built from the sign-in claims and
        /// pushed to the cloud, or a copy of the profile already in the cloud. It looks the profile
        /// up by UserId, which reads the context the caller just stored, and finally stores the
        /// signed-in id under CLOUD_USERID_KEY so UserId still works when no context identifier is
        /// available.
        /// </summary>
        public async Task UpdateUserInfo(UserContext user, bool checkForNewLogin = false)
        {
            // GetUserProfileDataById fetches a fresh token, which runs another silent sign-in and
            // replaces _userContext; it gives null when there is no token, on a timeout or on an
            // HTTP error.
            var userProfile = await GetUserProfileDataById(UserId);

            // Because && binds tighter than ||, this reads: (no new-login check and no cloud
            // profile) or the cloud email equals the literal Email Address. For example, a call
            // after a password reset that finds no profile, or any call whose stored email is that
            // literal, rebuilds the profile from the sign-in values and sends it.
            if(!checkForNewLogin && userProfile == null || string.Equals(userProfile?.Email, "Email Address"))
            {
                UserProfile = new UserProfileData
                {
                    Email = user.EmailAddress,
                    FirstName = user.GivenName,
                    LastName = user.FamilyName,
                    SpamMe = false,
                    UserId = user.UserIdentifier,
                    Provider = user.IdentityProvider,
                    LastModifiedDate = DateTime.UtcNow.Ticks
                };
                // Sends the claim names with spamMe false; UpdateUserProfile takes email, provider
                // and modified date from the UserProfile assigned just above.
                await UpdateUserProfile(UserProfile.FirstName, UserProfile.LastName, false);
            }
            else
            {
                // New login
                if(checkForNewLogin && userProfile?.UserId == null)
                {
                    UserProfile = new UserProfileData
                    {
                        Email = user.EmailAddress,
                        FirstName = user.GivenName,
                        LastName = user.FamilyName,
                        SpamMe = false,
                        UserId = user.UserIdentifier,
                        Provider = user.IdentityProvider,
                        LastModifiedDate = DateTime.UtcNow.Ticks
                    };
                    await UpdateUserProfile(UserProfile.FirstName, UserProfile.LastName, false);
                    MessagingCenter.Send(this as ICloudService, "ShowUserProfilePage");
                }
                else
                {
                    // Here userProfile is never null: either the new-login check is on and the
                    // profile has a user id, or the check is off and the first condition already
                    // excluded null. Cloud values win over the sign-in claims, a missing SpamMe
                    // becomes false and a missing modified date becomes 0.
                    UserProfile = new UserProfileData
                    {
                        Email = userProfile?.Email,
                        FirstName = userProfile?.FirstName,
                        LastName = userProfile?.LastName,
                        SpamMe = userProfile?.SpamMe ?? false,
                        UserId = userProfile.UserId,
                        Provider = userProfile.Provider,
                        LastModifiedDate = userProfile?.LastModifiedDate ?? 0
                    };
                }
            }
            // Stored even when the cloud lookups above failed, so UserId can still fall back to it
            // later.
            _helper.SetProperty(CLOUD_USERID_KEY, user.UserIdentifier);
        }

        /// <summary>
        /// False when there is no context; the context is replaced by each GetAccessToken call, so
        /// this follows the latest silent sign-in.
        /// </summary>
        public bool IsUserAuthenticated { get { return _userContext?.IsLoggedOn ?? false;  } }
        /// <summary>
        /// Falls back from the context identifier to the stored property and then to an empty
        /// string, so it is never null; SendDeviceInfo treats a blank value as signed out.
        /// </summary>
        public string UserId { get { return _userContext?.UserIdentifier ?? _helper.GetProperty(CLOUD_USERID_KEY) ?? ""; } }
        public UserProfileData UserProfile { get; private set; }
        /// <summary>
        /// Empty string when there is no context.
        /// </summary>
        public string UserProvider { get { return _userContext?.IdentityProvider ?? ""; } }

        /// <summary>
        /// Every authenticated call goes through here. It returns null when offline or when the
        /// silent sign-in throws, logging the exception as login required without rethrowing.
        /// Otherwise it replaces _userContext with the silent sign-in result and returns its token,
        /// which is also null if that result is null.
        /// </summary>
        async Task<string> GetAccessToken()
        {
            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.GetAccessToken: No Internet connection detected.");
                    return null;
                }

                _userContext = await _authenticationService.SignInAsync(true);

                return _userContext?.AccessToken;
            }
            catch(Exception)
            {
                SystemLog.Instance.Error("CloudService.GetAccessToken: Login required.");
                return null;
            }
        }

        /// <summary>
        /// Sign-out errors are only logged; the stored user id is still cleared, subscribers get
        /// the new auth state, a Logout event is tracked and the sync timer is told to reset.
        /// </summary>
        public async Task LogOut()
        {
            try
            {
                _userContext = await _authenticationService.SignOutAsync();
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"CloudService.LogOut Failed to retrieve cached accounts. msg: {ex.Message}");
            }

            _helper.SetProperty(CLOUD_USERID_KEY, "");
            SetAuthState();
            MetricsManager.TrackEvent(eEventCategory.Account, "Logout", null);
            MessagingCenter.Send(this as ICloudService, SyncConstants.RESET_SYNC_TIMER);
        }

        /// <summary>
        /// Geocodes free text and returns the first result's location. It returns null when the
        /// status is ZERO_RESULTS or when anything throws, such as a network error or a response
        /// without a status, and an empty GoogleLocation when the status is something else and no
        /// results came back.
        /// </summary>
        public async Task<GoogleLocation> GetLocationFromQuery(string queryString)
        {
            GoogleLocation location = new GoogleLocation();

            try
            {
                // The second argument makes Flurl encode spaces as plus signs, so a query such as
                // Lake Geneva WI is sent as Lake+Geneva+WI.
                queryString = Url.Encode(queryString, true);
                var result = await (GOOGLE_API_URL + queryString + GoogleApiKey).GetJsonAsync<GoogleMapsApiResponse>();
                // ToUpper makes the comparison case-insensitive, so a status of zero_results also
                // returns null.
                if (result.status.ToUpper().Equals(ZERO_RESULTS)) { return null; }

                if (result.results.Length > 0)
                {
                    location = result.results[0].geometry.location;
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("CloudService.GetLocationFromQuery: " + ex.Message);
                return null;
            }

            return location;
        }

        /// <summary>
        /// Asks the dealer locator for at most 20 dealers within MAPPING_RADIUS of the point,
        /// starting at offset 0. Every failure, including being offline, returns the empty list
        /// created here, so callers cannot tell no dealers from a failed call. Each cloud outcome
        /// is tracked as a Dealer Service event, with success recorded only after the list has been
        /// parsed.
        /// </summary>
        public async Task<List<Dealer>> GetDealers(double latitude, double longitude)
        {
            var dealerList = new List<Dealer>();
            var cloudUrl = string.Empty;
            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.GetDealers: No Internet connection detected.");
                    return dealerList;
                }

                // Invariant culture keeps the dot as decimal separator whatever the device locale,
                // so 42.73 is sent as 42.73 rather than 42,73.
                string lon = Url.Encode(longitude.ToString(CultureInfo.InvariantCulture), true);
                string lat = Url.Encode(latitude.ToString(CultureInfo.InvariantCulture), true);
                // With latitude 42.73 and longitude -88.1 the query becomes
                // lat=42.73&long=-88.1&limit=20&offset=0&radius=100.
                cloudUrl = $"{MERCURY_CLOUD_URL}/DealerLocatorService/v1/Dealers?lat={lat}&long={lon}&limit={20}&offset={0}&radius={MAPPING_RADIUS}";
                dealerList = await cloudUrl.GetJsonAsync<List<Dealer>>();
            }
            catch (JsonSerializationException jEx)
            {
                SystemLog.Instance.Error($"Error serializing dealer list from cloud. URL: {cloudUrl} Error: {jEx.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - JSON Serialization Error" } });
                return dealerList;
            }
            catch (FlurlHttpException fEx)
            {
                SystemLog.Instance.Error($"Error getting dealer list from cloud. URL:  {cloudUrl} Error: {fEx.Message}");
                string message;
                try
                {
                    // A null body keeps the exception message; otherwise the body is parsed as
                    // ErrorResponse and its Message used. A body that is not valid JSON throws
                    // here and falls back to the exception message, while valid JSON without a
                    // message gives null.
                    message = await fEx.GetResponseStringAsync() == null ?
                    fEx.Message :
                    ((ErrorResponse)JsonConvert.DeserializeObject(await fEx.GetResponseStringAsync(), typeof(ErrorResponse)))?.Message;
                }
                catch (Exception)
                {
                    message = fEx.Message;
                }

                SystemLog.Instance.Error($"Error getting dealer list from cloud. Message: {message}");
                
                // Bad Gateway and Not Found are tracked as the service being unavailable; any
                // other status, or no response at all, is tracked as an internet failure.
                if (fEx.Call?.Response?.StatusCode == HttpStatusCode.BadGateway || fEx.Call?.Response?.StatusCode == HttpStatusCode.NotFound)
                {
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Bad Gateway or Not Found" } });
                }
                else
                {
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Internet" } });
                }

                return dealerList;
            }
            catch (HttpRequestException hEx)
            {
                SystemLog.Instance.Error($"Error (other HTTP) getting dealer list from cloud. URL: {cloudUrl}");
                SystemLog.Instance.Error($"Error (other HTTP) getting dealer list from cloud. Message: {hEx.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Other HTTP" } });
                return dealerList;
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"Error (other) getting dealer list from cloud. URL: {cloudUrl}");
                SystemLog.Instance.Error($"Error (other) getting dealer list from cloud. Message: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Unknown" } });
                return dealerList;
            }
            MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Success" }, { "Message", "" } });
            return dealerList;
        }

        /// <summary>
        /// Same request handling, error classification and metrics as GetDealers, but against the
        /// fixed Special path with no location parameters; every failure returns the empty list.
        /// </summary>
        public async Task<List<Dealer>> GetSpecialDealers()
        {
            var dealerList = new List<Dealer>();
            var cloudUrl = string.Empty;

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.GetSpecialDealers: No Internet connection detected.");
                    return dealerList;
                }

                cloudUrl = $"{MERCURY_CLOUD_URL}/DealerLocatorService/v1/Dealers/Special";
                dealerList = await cloudUrl.GetJsonAsync<List<Dealer>>();
            }
            catch (JsonSerializationException jEx)
            {
                SystemLog.Instance.Error($"Error serializing dealer list from cloud. URL: {cloudUrl} Error: {jEx.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - JSON Serialization Error" } });
                return dealerList;
            }
            catch (FlurlHttpException fEx)
            {
                SystemLog.Instance.Error($"Error getting dealer list from cloud. URL:  {cloudUrl} Error: {fEx.Message}");
                string message;
                try
                {
                    message = await fEx.GetResponseStringAsync() == null ?
                    fEx.Message :
                    ((ErrorResponse)JsonConvert.DeserializeObject(await fEx.GetResponseStringAsync(), typeof(ErrorResponse)))?.Message;
                }
                catch (Exception)
                {
                    message = fEx.Message;
                }

                SystemLog.Instance.Error($"Error getting dealer list from cloud. Message: {message}");

                if (fEx.Call?.Response?.StatusCode == HttpStatusCode.BadGateway || fEx.Call?.Response?.StatusCode == HttpStatusCode.NotFound)
                {
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Bad Gateway or Not Found" } });
                }
                else
                {
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Internet" } });
                }

                return dealerList;
            }
            catch (HttpRequestException hEx)
            {
                SystemLog.Instance.Error($"Error (other HTTP) getting dealer list from cloud. URL: {cloudUrl}");
                SystemLog.Instance.Error($"Error (other HTTP) getting dealer list from cloud. Message: {hEx.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Other HTTP" } });
                return dealerList;
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"Error (other) getting dealer list from cloud. URL: {cloudUrl}");
                SystemLog.Instance.Error($"Error (other) getting dealer list from cloud. Message: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Unknown" } });
                return dealerList;
            }
            MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Success" }, { "Message", "" } });
            return dealerList;
        }

        /// <summary>
        /// Returns an empty DealerInfo, not null, when offline or on any failure, using the same
        /// error classification and metrics as the dealer list calls.
        /// </summary>
        public async Task<DealerInfo> GetDealerById(string dealerId)
        {
            var dealerinfo = new DealerInfo();
            var cloudUrl = string.Empty;
            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.GetDealerById: No Internet connection detected.");
                    return dealerinfo;
                }

                // Encoding the id keeps characters such as / or ? from changing the path or adding
                // query parameters.
                string encodedDealerId = Url.Encode(dealerId, true);
                cloudUrl = $"{MERCURY_CLOUD_URL}/DealerLocatorService/v1/Dealers/{encodedDealerId}";
                dealerinfo = await cloudUrl.GetJsonAsync<DealerInfo>();
            }
            catch (JsonSerializationException jEx)
            {
                SystemLog.Instance.Error($"Error serializing dealer info from cloud. URL:  {cloudUrl} Error: {jEx.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - JSON Serialization Error" } });
                return dealerinfo;
            }
            catch (FlurlHttpException fEx)
            {
                SystemLog.Instance.Error($"Error getting dealer info from cloud. URL: {cloudUrl}");
                
                string message;
                try
                {
                    message = await fEx.GetResponseStringAsync() == null ?
                    fEx.Message :
                    ((ErrorResponse)JsonConvert.DeserializeObject(await fEx.GetResponseStringAsync(), typeof(ErrorResponse)))?.Message;
                }
                catch (Exception)
                {
                    message = fEx.Message;
                }

                SystemLog.Instance.Error($"Error getting dealer info from cloud. Message: {message}");

                if (fEx.Call?.Response?.StatusCode == HttpStatusCode.BadGateway || fEx.Call?.Response?.StatusCode == HttpStatusCode.NotFound)
                {
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Bad Gateway or Not Found" } });
                }
                else
                {
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Internet" } });
                }

                return dealerinfo;
            }
            catch (HttpRequestException hEx)
            {
                SystemLog.Instance.Error($"Error (other HTTP) getting dealer info from cloud. URL: {cloudUrl}");
                SystemLog.Instance.Error($"Error (other HTTP) getting dealer info from cloud. Message: {hEx.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Other HTTP" } });
                return dealerinfo;
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"Error (other) getting dealer info cloud. URL: {cloudUrl}");
                SystemLog.Instance.Error($"Error (other) getting dealer info cloud. Message: {ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Dealer Service Failure - Unknown" } });
                return dealerinfo;
            }
            MetricsManager.TrackEvent(eEventCategory.Cloud, "Dealer Service", new Dictionary<string, string> { { "Result", "Success" }, { "Message", "" } });
            return dealerinfo;
        }

        /// <summary>
        /// Broadcasts CloudAuthUpdate with the current IsUserAuthenticated value; LoginAsync and
        /// LogOut call it after the sign-in and sign-out changes they make.
        /// </summary>
        void SetAuthState()
        {
            MessagingCenter.Send(this as ICloudService, "CloudAuthUpdate", IsUserAuthenticated);
        }

        /// <summary>
        /// Rounds to seven decimal places with midpoints away from zero; for example 45.123456789
        /// becomes 45.1234568. App start and connection reports send the rounded value cast to
        /// decimal.
        /// </summary>
        double LocationObfuscation(double latOrLong)
        {
            return Math.Round(latOrLong, 7, MidpointRounding.AwayFromZero);
        }

        // Cloud related methods
        public async Task SendDeviceInfo(string deviceId)
        {
            // Registers this device against the signed-in user; nothing is sent when UserId is
            // blank or no token can be obtained. DeviceId is the caller's argument while
            // SerialNumber is the IDeviceInfo id. Only Flurl errors are caught, so anything else
            // thrown while building or sending the request reaches the caller.
            if (string.IsNullOrWhiteSpace(UserId)) { return; }

            var accessToken = await GetAccessToken();
            if(accessToken == null) { return; }

            try
            {
                var serialNumber = _deviceId;
                var url = $"{MERCURY_CLOUD_URL}/DeviceService/v1/Devices/Add";
                var phoneInfo = new PhoneInfo();

                var request = new AddDeviceRequest
                {
                    UserProfileId = UserId,
                    DeviceId = deviceId,
                    Os = phoneInfo.Os,
                    OsVersion = phoneInfo.OsVersion,
                    AppVersion = AppVersion,
                    Model = phoneInfo?.Model,
                    SerialNumber = serialNumber
                };
                await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request);
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SendDeviceInfo msg: Request Timeout"); }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SendDeviceInfo msg: {httpEx.Message}"); }
        }

        /// <summary>
        /// True only when the service answers 200. Flurl throws for non-success statuses by
        /// default, and those, timeouts and a missing token all return false, so an unknown serial
        /// and a failed request look the same to the caller.
        /// </summary>
        public async Task<bool> ValidateEngineSerialNumber(string engineSerialNumber)
        {
            try
            {
                var accssToken = await GetAccessToken();

                if (accssToken == null)
                {
                    SystemLog.Instance.Error($"CloudService.ValidateEngineSerialNumber ID: No Access Token");
                    return false;
                }

                var url = $"{MERCURY_CLOUD_URL}/EngineService/v1/Engines/ValidateSerial?engineSerialNumber={engineSerialNumber}";
                var response = await url.WithOAuthBearerToken(accssToken).GetAsync();

                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.ValidateEngineSerialNumber SerialNumber: {engineSerialNumber}"); return false; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.ValidateEngineSerialNumber SerialNumber: {engineSerialNumber} msg: {httpEx.Message}"); return false; }
        }

        /// <summary>
        /// Returns an empty EngineMaintenance, rather than null, when there is no token or the
        /// request times out or fails.
        /// </summary>
        public async Task<EngineMaintenance> GetEngineMaintenanceSpecs(string engineSerialNumber)
        {
            var engineMaintenance = new EngineMaintenance();
            try
            {
                var accssToken = await GetAccessToken();

                if (accssToken == null)
                {
                    SystemLog.Instance.Error($"CloudService.GetEngineMaintenanceSpecs ID: No Access Token");
                    return engineMaintenance;
                }

                var url = $"{MERCURY_CLOUD_URL}/EngineService/v1/Engines/EngineMaintenance?engineSerialNumber={engineSerialNumber}";
                return await url.WithOAuthBearerToken(accssToken).GetJsonAsync<EngineMaintenance>();
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.GetEngineMaintenanceSpecs SerialNumber: {engineSerialNumber}"); return engineMaintenance; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.GetEngineMaintenanceSpecs SerialNumber: {engineSerialNumber} msg: {httpEx.Message}"); return engineMaintenance; }
        }

        public async Task SendApplicationStart()
        {
            try
            {
                var url = $"{MERCURY_CLOUD_URL}/ApplicationStartService/v1/ApplicationStarts";
                var position = _location.GetCurrentPosition();
                var phoneInfo = new PhoneInfo();

                // The timestamp is converted to UTC so reports from devices in different time
                // zones share one clock.
                var request = new AddApplicationStartRequest {
                    Data = new ApplicationStartViewModel
                    {
                        UserId = UserId,
                        DeviceId = _deviceId,
                        Latitude = (decimal)LocationObfuscation(position.Latitude),
                        Longitude = (decimal)LocationObfuscation(position.Longitude),
                        OS = phoneInfo?.Os,
                        OSVersion = phoneInfo?.OsVersion,
                        AppVersion = AppVersion,
                        Model = phoneInfo?.Model,
                        Timestamp = DateTime.Now.ToUniversalTime()
                    }
                };
                await url?.PostJsonAsync(request);
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SendAppStartUpdate msg: Request Timeout"); }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SendAppStartUpdate msg: {httpEx.Message}"); }
        }

        /// <summary>
        /// Same payload shape, rounding and error handling as SendApplicationStart, posted to the
        /// application connection service instead.
        /// </summary>
        public async Task SendApplicationConnection()
        {
            try
            {
                var url = $"{MERCURY_CLOUD_URL}/ApplicationConnectionService/v1/ApplicationConnections";
                var position = _location.GetCurrentPosition();
                var phoneInfo = new PhoneInfo();

                var request = new AddApplicationConnectionRequest
                {
                    Data = new ApplicationConnectionViewModel
                    {
                        UserId = UserId,
                        DeviceId = _deviceId,
                        Latitude = (decimal)LocationObfuscation(position.Latitude),
                        Longitude = (decimal)LocationObfuscation(position.Longitude),
                        OS = phoneInfo?.Os,
                        OSVersion = phoneInfo?.OsVersion,
                        AppVersion = AppVersion,
                        Model = phoneInfo?.Model,
                        Timestamp = DateTime.Now.ToUniversalTime()
                    }
                };
                await url?.PostJsonAsync(request);
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SendModuleConnectUpdate msg: Request Timeout"); }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SendModuleConnectUpdate msg: {httpEx.Message}"); }
        }

        /// <summary>
        /// Returns null when no boat profile is current; otherwise pairs UserId with the current
        /// profile's Id, used as the engine serial number, and its wireless module serial, which is
        /// null when the profile has no module data.
        /// </summary>
        public EngineMessage GetEngineMessageData()
        {
            EngineMessage result = null;

            if (_profile.Current != null)
            {
                var engineSerialNumber = _profile.Current?.Id;
                var wirelessModuleSerialNumber = _profile.Current?.ModuleData?.WirelessModuleSerialNumber;
                result = new EngineMessage(UserId, engineSerialNumber, wirelessModuleSerialNumber);
            }

            return result;
        }

        /// <summary>
        /// Adds the caller's software version to the Fault from GetFaultDetail; that method returns
        /// a new Fault on each of its paths, so the result is never null here.
        /// </summary>
        public async Task<VesselViewMobile.Core.Faults.Models.Fault> DecodeFault(VesselViewMobile.Core.Faults.Models.IFault fault, string softwareVersion)
        {
            var decodedFault = await GetFaultDetail(fault, softwareVersion);

            decodedFault.SoftwareVersion = softwareVersion;
            return decodedFault;
        }

        /// <summary>
        /// Builds a Fault from a cloud lookup of the fault's texts, or from a placeholder response
        /// whose Action tells the user why details are missing. markProcessed stays true only when
        /// the lookup succeeded with a code of 0 or 200; every fallback clears it, and the flag is
        /// passed to the Fault constructor with the response.
        /// </summary>
        async Task<VesselViewMobile.Core.Faults.Models.Fault> GetFaultDetail(VesselViewMobile.Core.Faults.Models.IFault fault, string softwareVersion)
        {
            var markProcessed = true;
            DecodeFaultResponse response = null;
            // The cast yields null for faults that are not UniversalFault; it is only used when
            // FaultType is Universal.
            var uFault = fault as UniversalFault;
            var languageCulture = DependencyService.Get<ILocalize>().GetLanguageAndCulture();
            // Language and country are lower-cased into the query, so a pair such as (EN, US) is
            // sent as language=en&country=us.
            var lang = languageCulture.Item1?.ToLower();
            var locale = languageCulture.Item2?.ToLower();
            // Fetched before the try; GetAccessToken handles its own errors and gives null, which
            // leads to the login placeholder below.
            var accessToken = await GetAccessToken();

            try
            {
                // Don't query cloud if not logged in OR has not logged in after an update
                if (IsUserAuthenticated && accessToken != null)
                {
                    // Universal faults are looked up by their id parts, legacy faults by id and
                    // the software version passed in.
                    var url = fault.FaultType == FaultType.Universal ?
                        MERCURY_CLOUD_URL + $"/FaultService/v2/Faults/Universal?faultId={uFault.FaultId}&type={uFault.FailureTypeId}&actionId={uFault.ActionId}&short={uFault.ShortId}&long={uFault.LongId}&language={lang}&country={locale}" :
                        MERCURY_CLOUD_URL + $"/FaultService/v2/Faults/Legacy?faultId={fault.FaultId}&software={softwareVersion}&language={lang}&country={locale}";

                    response = await url.WithOAuthBearerToken(accessToken).GetJsonAsync<DecodeFaultResponse>();
                    SystemLog.Instance.Debug(url);
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Success" }, { "Message", "" } });
                }
                else
                {
                    response = new DecodeFaultResponse { Action = AppResources.FaultLogInToAccessDetailedInfo };
                    markProcessed = false;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - Login" } });
                }
            }
            catch(FlurlHttpException fEx)
            {
                // A missing response gives a null status, which falls through to the
                // internet-connection branch.
                var response2 = fEx.Call.Response?.StatusCode;
                response = new DecodeFaultResponse();
                
                if (response2 == HttpStatusCode.BadGateway || response2 == HttpStatusCode.NotFound)
                {
                    response.Action = AppResources.FaultServiceIsDownTryLater;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - Bad Gateway or Not Found" } });
                }
                else if (response2 == HttpStatusCode.Unauthorized)
                {
                    // A 401 signs the user out, which clears the stored id and broadcasts the auth
                    // change, and the placeholder asks the user to log in again; no metric is
                    // tracked for this case here.
                    await LogOut();
                    response.Action = AppResources.FaultLogInToAccessDetailedInfo;
                }
                else
                {
                    response.Action = AppResources.PleaseCheckYourInternetConnection;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - Internet" } });
                }
                markProcessed = false;
                SystemLog.Instance.Error($"{AppResources.FaultErrorOtherGettingInfoFromCloud}{fEx.Message}");
            }
            catch (Exception ex)
            {
                response = new DecodeFaultResponse()
                {
                    Action = AppResources.FaultUnkownErrorAttemptingToRetrieve
                };
                markProcessed = false;
                SystemLog.Instance.Error($"{AppResources.FaultErrorOtherGettingInfoFromCloud}{ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - unknown" } });
            }

            if (response != null)
            {
                // The service can report its own error in Code, where 0 and 200 count as success.
                // Code 2000 gets the technician message with the code in LongDescription; any
                // other code shows a retry message such as An error (500) occurred attempting to
                // retrieve fault details. Both cases clear markProcessed.
                if (response.Code != (int)HttpStatusCode.OK && response.Code != 0)
                {
                    if (response.Code == 2000)
                    {
                        response.Action = AppResources.FaultCheckWithTechnicianForMoreInfo;
                        response.LongDescription = $"{AppResources.FaultNoDetailedInfoFound} {AppResources.Error}: 2000";
                        markProcessed = false;
                    }
                    else
                    {
                        response.Action = $"An error ({response.Code}) occurred attempting to retrieve fault details.  Please try again later.";
                        markProcessed = false;
                    }
                }

                return new VesselViewMobile.Core.Faults.Models.Fault(fault, response, markProcessed);
            }

            // Reached only when the JSON body deserialised to null; the Fault is then built from
            // the raw fault alone.
            return new VesselViewMobile.Core.Faults.Models.Fault(fault);
        }
        
        /// <summary>
        /// Re-queries translations for a stored fault and writes them back through
        /// UpdateFaultTranslations, also on failure, when the placeholder Action, zero ids and
        /// markProcessed false are written. Unlike GetFaultDetail it rebuilds the request from
        /// BaseFaultJSON and the saved software version, and marks the fault processed only if all
        /// ten id and text fields came back filled.
        /// </summary>
        public async Task RefreshFault(IRealmFault fault)
        {
            var markProcessed = true;
            DecodeFaultResponse response = null;
            var languageCulture = DependencyService.Get<ILocalize>().GetLanguageAndCulture();
            var lang = languageCulture.Item1?.ToLower();
            var locale = languageCulture.Item2?.ToLower();
            var accessToken = await GetAccessToken();

            try
            {
                // Don't query cloud if not logged in OR has not logged in after an update
                if(IsUserAuthenticated && accessToken != null)
                {
                    string url;

                    if(fault.IsUniversalFault)
                    {
                        // The stored JSON is deserialised into the type chosen by
                        // IsUniversalFault; a JSON error here is caught by the general handler and
                        // gives the unknown-error placeholder.
                        var uFault = JsonConvert.DeserializeObject<UniversalFault>(fault.BaseFaultJSON);
                        url = MERCURY_CLOUD_URL + $"/FaultService/v2/Faults/Universal?faultId={uFault.FaultId}&type={uFault.FailureTypeId}&actionId={uFault.ActionId}&short={uFault.ShortId}&long={uFault.LongId}&language={lang}&country={locale}";
                    }
                    else
                    {
                        var lFault = JsonConvert.DeserializeObject<LegacyFault>(fault.BaseFaultJSON);
                        // Legacy lookups use the software version saved with the fault.
                        url = MERCURY_CLOUD_URL + $"/FaultService/v2/Faults/Legacy?faultId={lFault.FaultId}&software={fault.SoftwareVersion}&language={lang}&country={locale}";
                    }

                    response = await url.WithOAuthBearerToken(accessToken).GetJsonAsync<DecodeFaultResponse>();
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Success" }, { "Message", "" } });
                }
                else
                {
                    response = new DecodeFaultResponse { Action = AppResources.FaultLogInToAccessDetailedInfo };
                    markProcessed = false;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - Login" } });
                }
            }
            catch(FlurlHttpException fEx)
            {
                var httpResponse = fEx.Call.Response?.StatusCode;
                response = new DecodeFaultResponse();

                if (httpResponse == HttpStatusCode.BadGateway || httpResponse == HttpStatusCode.NotFound)
                {
                    response.Action = AppResources.FaultServiceIsDownTryLater;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - Service Unavailable" } });
                }
                else if (httpResponse == HttpStatusCode.Unauthorized)
                {
                    // Same 401 handling as GetFaultDetail, except that a Login failure event is
                    // also tracked.
                    await LogOut();
                    response.Action = AppResources.FaultLogInToAccessDetailedInfo;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - Login" } });
                }
                else
                {
                    response.Action = AppResources.PleaseCheckYourInternetConnection;
                    MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - Internet" } });
                }
                markProcessed = false;
                SystemLog.Instance.Error($"{AppResources.FaultErrorOtherGettingInfoFromCloud}{fEx.Message}");
            }
            catch(Exception ex)
            {
                response = new DecodeFaultResponse() 
                { 
                    Action = AppResources.FaultUnkownErrorAttemptingToRetrieve
                };
                markProcessed = false;
                SystemLog.Instance.Error($"{AppResources.FaultErrorOtherGettingInfoFromCloud}{ex.Message}");
                MetricsManager.TrackEvent(eEventCategory.Cloud, "Fault Service", new Dictionary<string, string> { { "Result", "Failure" }, { "Message", "Fault Translation Failure - Unknown" } });
            }

            if(response != null)
            {
                if (response.Code != (int)HttpStatusCode.OK && response.Code != 0)
                {
                    if (response.Code == 2000)
                    {
                        response.Action = AppResources.FaultCheckWithTechnicianForMoreInfo;
                        response.LongDescription = $"{AppResources.FaultNoDetailedInfoFound} {AppResources.Error}: 2000";
                        markProcessed = false;
                    }
                    else
                    {
                        response.Action = $"An error ({response.Code}) occurred attempting to retrieve fault details.  Please try again later.";
                        markProcessed = false;
                    }
                }
                else
                {
                    // A success code is not enough here: any zero id or empty text, for example a
                    // reply complete except for LongDescription, leaves markProcessed false so the
                    // fault is not recorded as fully translated.
                    if (response.FaultTypeId == 0) { markProcessed = false; }
                    if (response.FailureTypeId == 0) { markProcessed = false; }
                    if (response.ActionId == 0) { markProcessed = false; }
                    if (response.ShortDescriptionId == 0) { markProcessed = false; }
                    if (response.LongDescriptionId == 0) { markProcessed = false; }
                    if (string.IsNullOrEmpty(response.FaultType)) { markProcessed = false; }
                    if (string.IsNullOrEmpty(response.FailureType)) { markProcessed = false; }
                    if (string.IsNullOrEmpty(response.Action)) { markProcessed = false; }
                    if (string.IsNullOrEmpty(response.ShortDescription)) { markProcessed = false; }
                    if (string.IsNullOrEmpty(response.LongDescription)) { markProcessed = false; }
                }

                // BaseFaultJSON is passed back unchanged together with the new ids, texts and
                // flag.
                fault.UpdateFaultTranslations(fault.BaseFaultJSON,
                    response.FaultTypeId, 
                    response.FailureTypeId, 
                    response.ActionId, 
                    response.ShortDescriptionId, 
                    response.LongDescriptionId,
                    response.FaultType, 
                    response.FailureType, 
                    response.Action, 
                    response.ShortDescription, 
                    response.LongDescription,
                    markProcessed);
            }
        }

        /// <summary>
        /// Reads a stored date string by key and parses it with invariant culture. A missing or
        /// empty value gives default(DateTime), the minimum value, and a value that cannot be
        /// parsed throws FormatException to the caller.
        /// </summary>
        static DateTime GetLastSyncDate(string lastSyncType)
        {
            var lastSyncDate = Xamarin.Forms.DependencyService.Get<IRepositoryHelper>().GetProperty(lastSyncType);

            var result = new DateTime();
            if (!string.IsNullOrEmpty(lastSyncDate)) { result = Convert.ToDateTime(lastSyncDate, CultureInfo.InvariantCulture); }
            return result;
        }

        /// <summary>
        /// Asks the SyncCheck endpoint for the given type whether the cloud holds changes since
        /// lastSyncDate and returns the Data flag of the reply. No token, a type without an
        /// endpoint in the switch and any exception all return false, so false means either no
        /// change or no answer.
        /// </summary>
        public async Task<bool> CheckSyncNeeded(eSyncType syncType, string lastSyncDate)
        {
            try
            {
                var accessToken = await GetAccessToken();

                if(accessToken == null) { return false; }

                var cloudUrl = string.Empty;
                var request = new SyncCheckRequest
                {
                    UserId = UserId,
                    DeviceId = _deviceId,
                    Timestamp = lastSyncDate
                };

                switch (syncType)
                {
                    case eSyncType.BLOCKED_FAULT:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/BlockedFaultService/v1/BlockedFaults/SyncCheck";
                        break;
                    case eSyncType.CHECKLIST:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/ChecklistService/v1/Checklists/SyncCheck";
                        break;
                    case eSyncType.DAY_CHECKLIST:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/DayChecklistService/v1/DayChecklists/SyncCheck";
                        break;
                    case eSyncType.CONFIGURATION:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/ConfigurationService/v1/Settings/SyncCheck";
                        break;
                    case eSyncType.IGNORED_FAULT:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/IgnoredFaultService/v1/IgnoredFaults/SyncCheck";
                        break;
                    case eSyncType.MOMENTS:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/MomentService/v1/Moments/SyncCheck";
                        break;
                    case eSyncType.PERFORMANCE_RUN:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/PerformanceRunService/v1/PerformanceRuns/SyncCheck";
                        break;
                    case eSyncType.PREFERRED_DEALER:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/PreferredDealerService/v1/PreferredDealers/SyncCheck";
                        break;
                    case eSyncType.USER_PROFILE:
                        cloudUrl = $"{MERCURY_CLOUD_URL}/UserProfileService/v1/UserProfiles/SyncCheck";
                        break;
                }

                // A sync type not handled by the switch leaves the URL empty and returns false
                // without a request.
                if (string.IsNullOrEmpty(cloudUrl)) { return false; }
                var response = await cloudUrl.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<SyncCheckResponse>();
                return response.Data;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Sends the given local preferred dealers and returns the cloud's list, or an empty list
        /// when the token is missing, the device is offline, the call fails or the cloud answers
        /// with none. Every failure also sends PREFERRED_DEALERS_SYNC_ERROR from this object as
        /// ISyncErrorSender. GetAccessToken already returns null offline, so being offline normally
        /// takes the no-token path before the connectivity check.
        /// </summary>
        public async Task<List<PreferredDealerViewModel>> SyncPreferredDealers(List<IPreferredDealer> preferredDealers)
        {
            var pdealers = new List<PreferredDealerViewModel>();
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncPreferredDealers: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PREFERRED_DEALERS_SYNC_ERROR);
                return pdealers;
            }

            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncPreferredDealers: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PREFERRED_DEALERS_SYNC_ERROR);
                    return pdealers;
                }

                var lastSyncDate = GetLastSyncDate(SyncConstants.PREFERRED_DEALERS_LAST_SYNC_DATE);
                var url = $"{MERCURY_CLOUD_URL}/PreferredDealerService/v1/PreferredDealers/Sync";

                var request = new SyncPreferredDealersRequest
                {
                    UserId = UserId,
                    DeviceId = _deviceId,
                    Data = PreferredDealerMapper.MapToViewModel(preferredDealers)
                };

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<List<PreferredDealerViewModel>>();

                if (response.Count > 0)
                {
                    pdealers = response;
                }
                return pdealers;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncPreferredDealers msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PREFERRED_DEALERS_SYNC_ERROR); return pdealers; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncPreferredDealers msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PREFERRED_DEALERS_SYNC_ERROR); return pdealers; }
        }

        /// <summary>
        /// Same flow as SyncPreferredDealers, with the device OS added to the request. Each
        /// returned profile is then written back locally through SetCloudBoatProfileId; that is
        /// where local boats and their children get the cloud ids the engine, maintenance and fault
        /// syncs group by, so those syncs can match records only after this one has run.
        /// </summary>
        public async Task<List<BoatProfileViewModel>> SyncBoatProfiles(List<IBoatProfile> boatProfiles)
        {
            var profiles = new List<BoatProfileViewModel>();
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncBoatProfiles: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.BOAT_PROFILE_SYNC_ERROR);
                return profiles;
            }

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncBoatProfiles: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.BOAT_PROFILE_SYNC_ERROR);
                    return profiles;
                }
                var phoneInfo = new PhoneInfo();

                var url = $"{MERCURY_CLOUD_URL}/BoatProfileService/v1/BoatProfiles/Sync";
                var request = new SyncBoatProfilesRequest
                {
                    UserId = UserId,
                    Device = _deviceId,
                    OS = phoneInfo?.Os,
                    Data = BoatProfileMapper.MapToBoatProfileData(boatProfiles)
                };

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<List<BoatProfileViewModel>>();
                if (response.Count > 0)
                {
                    profiles = response;

                    foreach (var profile in response)
                    {
                        SetCloudBoatProfileId(profile);
                    }
                }
                return profiles;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncBoatProfiles msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.BOAT_PROFILE_SYNC_ERROR); return profiles; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncBoatProfiles msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.BOAT_PROFILE_SYNC_ERROR); return profiles; }
        }

        /// <summary>
        /// Copies a returned cloud id onto the local boat found by RealmId and onto records tied to
        /// it; an unknown RealmId does nothing. The boat's own CloudId is set before the deletion
        /// check.
        /// </summary>
        void SetCloudBoatProfileId(BoatProfileViewModel profile)
        {
            var repoBoatProfile = _helper.GetByKey<IBoatProfile>(profile.RealmId);

            if (repoBoatProfile == null) { return; }
            repoBoatProfile.SetCloudId(profile.Id);

            // A profile the cloud marks deleted is removed locally, and its children keep their
            // old ids. Past this point the id goes to module data, engine slots 1 to 4 whatever
            // NumberOfEngines says, their maintenance, faults and fuel moments; ?. skips empty
            // slots, and each cast throws InvalidCastException for an object that does not
            // implement IBoatProfileCloud.
            if (profile.IsDeleted) { repoBoatProfile.Remove(); return; }

            ((IBoatProfileCloud)repoBoatProfile.ModuleData)?.SetCloudBoatProfileId(profile.Id);
            ((IBoatProfileCloud)repoBoatProfile.GetEngineInfo(1))?.SetCloudBoatProfileId(profile.Id);
            ((IBoatProfileCloud)repoBoatProfile.GetEngineInfo(2))?.SetCloudBoatProfileId(profile.Id);
            ((IBoatProfileCloud)repoBoatProfile.GetEngineInfo(3))?.SetCloudBoatProfileId(profile.Id);
            ((IBoatProfileCloud)repoBoatProfile.GetEngineInfo(4))?.SetCloudBoatProfileId(profile.Id);

            // Maintenance
            foreach (var maint in _helper.GetMaintenanceForEngine(repoBoatProfile.Id, 1, true))
            {
                ((IBoatProfileCloud)maint).SetCloudBoatProfileId(profile.Id);
            }
            // Maintenance is queried separately for each engine slot, so slots 1 to 4 take four
            // queries.
            foreach (var maint in _helper.GetMaintenanceForEngine(repoBoatProfile.Id, 2, true))
            {
                ((IBoatProfileCloud)maint).SetCloudBoatProfileId(profile.Id);
            }
            foreach (var maint in _helper.GetMaintenanceForEngine(repoBoatProfile.Id, 3, true))
            {
                ((IBoatProfileCloud)maint).SetCloudBoatProfileId(profile.Id);
            }
            foreach (var maint in _helper.GetMaintenanceForEngine(repoBoatProfile.Id, 4, true))
            {
                ((IBoatProfileCloud)maint).SetCloudBoatProfileId(profile.Id);
            }

            // Faults
            foreach (var fault in repoBoatProfile.Faults)
            {
                ((IBoatProfileCloud)fault).SetCloudBoatProfileId(profile.Id);
            }

            // Fuel
            var moments = _helper.GetAllFromRepository<IFuelMoment>(UserId, true).Where(m => m.RealmBoatProfileId == repoBoatProfile.Id);
            // Fuel moments are read for the whole user, so only those whose RealmBoatProfileId
            // equals this boat's local Id are updated.
            foreach (var moment in moments)
            {
                ((IBoatProfileCloud)moment).SetCloudBoatProfileId(profile.Id);
            }
        }

        /// <summary>
        /// Groups engines by boat before sending: one EngineProfile per local boat of this user,
        /// keyed by the boat's CloudId, then each engine is added to the first profile whose id
        /// equals the engine's CloudBoatProfileId. An engine that matches no profile is left out of
        /// the request without notice. Failures send ENGINES_SYNC_ERROR and give an empty list.
        /// </summary>
        public async Task<List<EngineProfile>> SyncEngineInfos(List<IEngineInfo> syncEngines)
        {
            var engineProfiles = new List<EngineProfile>();
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncDayChecklists: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.ENGINES_SYNC_ERROR);
                return engineProfiles;
            }

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncDayChecklists: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.ENGINES_SYNC_ERROR);
                    return engineProfiles;
                }

                var url = $"{MERCURY_CLOUD_URL}/EngineService/v1/Engines/Sync";

                var request = new SyncEnginesRequest
                {
                    DeviceId = _deviceId,
                    UserId = UserId
                };

                var boats = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>(UserId, true);
                foreach (var boat in boats)
                {
                    // Every boat gets a profile even when it has no engines to send, and two boats
                    // with the same CloudId leave engines only in the first one's list.
                    request.EngineProfiles.Add(new EngineProfile { BoatProfileId = boat.CloudId });
                }

                foreach (var eng in syncEngines)
                {
                    // With boats whose cloud ids are A and B, an engine whose CloudBoatProfileId
                    // is B goes into B's list and one whose id is C is not sent.
                    request.EngineProfiles.FirstOrDefault(ep => ep.BoatProfileId == ((IBoatProfileCloud)eng).CloudBoatProfileId)?.Engines.Add(EngineInfoMapper.MapToViewModel(eng));
                }

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<List<EngineProfile>>();

                if (response.Count > 0)
                {
                    engineProfiles = response;
                }
                return engineProfiles;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncEngineInfos msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.ENGINES_SYNC_ERROR); return engineProfiles; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncEngineInfos msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.ENGINES_SYNC_ERROR); return engineProfiles; }
        }

        /// <summary>
        /// Same grouping as SyncEngineInfos, with each maintenance log placed under the boat whose
        /// CloudId matches the log's CloudBoatProfileId; failures send MAINTENANCE_SYNC_ERROR.
        /// </summary>
        public async Task<List<MaintenanceProfile>> SyncMaintenanceLogs(List<IMaintenanceLogEntry> logs)
        {
            var maintenanceProfiles = new List<MaintenanceProfile>();
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncMaintenanceLogs: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.MAINTENANCE_SYNC_ERROR);
                return maintenanceProfiles;
            }

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncMaintenanceLogs: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.MAINTENANCE_SYNC_ERROR);
                    return maintenanceProfiles;
                }

                var url = $"{MERCURY_CLOUD_URL}/MaintenanceService/v1/MaintenanceLogs/Sync";

                var request = new SyncMaintenanceLogsRequest
                {
                    DeviceId = _deviceId,
                    UserId = UserId
                };

                var boats = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>(UserId, true);
                foreach (var boat in boats)
                {
                    request.MaintenanceProfiles.Add(new MaintenanceProfile { BoatProfileId = boat.CloudId });
                }

                foreach (var log in logs)
                {
                    request.MaintenanceProfiles.FirstOrDefault(ep => ep.BoatProfileId == ((IBoatProfileCloud)log).CloudBoatProfileId)?.MaintenanceLogs.Add(MaintenanceMapper.MapToViewModel(log));
                }

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<List<MaintenanceProfile>>();

                if (response.Count > 0)
                {
                    maintenanceProfiles = response;
                }
                return maintenanceProfiles;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncMaintenanceLogs msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.MAINTENANCE_SYNC_ERROR); return maintenanceProfiles; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncMaintenanceLogs msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.MAINTENANCE_SYNC_ERROR); return maintenanceProfiles; }
        }

        /// <summary>
        /// Same grouping again for stored faults, posted to the version 2 fault sync path; failures
        /// send FAULTS_SYNC_ERROR.
        /// </summary>
        public async Task<List<FaultProfile>> SyncFaults(List<IRealmFault> faults)
        {
            var faultProfiles = new List<FaultProfile>();
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncFaults: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.FAULTS_SYNC_ERROR);
                return faultProfiles;
            }

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncFaults: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.FAULTS_SYNC_ERROR);
                    return faultProfiles;
                }

                var url = $"{MERCURY_CLOUD_URL}/FaultService/v2/Faults/Sync";

                var request = new SyncFaultsRequest
                {
                    DeviceId = _deviceId,
                    UserId = UserId
                };

                var boats = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>(UserId, true);
                foreach (var boat in boats)
                {
                    request.FaultProfiles.Add(new FaultProfile { BoatProfileId = boat.CloudId });
                }

                foreach (var fault in faults)
                {
                    request.FaultProfiles.FirstOrDefault(ep => ep.BoatProfileId == ((IBoatProfileCloud)fault).CloudBoatProfileId)?.Faults.Add(FaultMapper.MapToFaultViewModel(fault));
                }

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<List<FaultProfile>>();

                if (response.Count > 0)
                {
                    faultProfiles = response;
                }
                return faultProfiles;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncFaults msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.FAULTS_SYNC_ERROR); return faultProfiles; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncFaults msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.FAULTS_SYNC_ERROR); return faultProfiles; }
        }

        /// <summary>
        /// Only boats that already have a cloud id are checked, so three boats of which one has no
        /// CloudId send two ids, and with none the method returns false without a request. No
        /// token, a null list or any other exception also give false.
        /// </summary>
        public async Task<bool> CheckBoatProfilesSyncNeeded(List<IBoatProfile> boatProfiles, string lastSyncDate)
        {
            try
            {
                var accessToken = await GetAccessToken();

                if(accessToken == null) { return false; }
                var cloudUrl = $"{MERCURY_CLOUD_URL}/BoatProfileChangeLogService/v1/BoatProfileChangeLogs/SyncCheck";

                var request = new BoatProfilesSyncCheckRequest
                {
                    BoatProfiles = boatProfiles.Where(x => !string.IsNullOrEmpty(x.CloudId)).Select(x => x.CloudId).ToList(),
                    LastSyncDate = lastSyncDate
                };

                if (request.BoatProfiles.Count <= 0) { return false; }
                var response = await cloudUrl.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<SyncCheckResponse>();
                return response.Data;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Posts the profile and copies the names, spam choice and modified date of the reply back
        /// into UserProfile. Email, provider and the modified date sent come from the current
        /// UserProfile, while the names are trimmed with null becoming empty. A null reply clears
        /// the names and sets the modified date to 0 but still returns true; handled failures send
        /// USER_PROFILE_SYNC_ERROR and return false.
        /// </summary>
        public async Task<bool> UpdateUserProfile(string firstName, string lastName, bool spamMe)
        {
            try
            {
                var accessToken = await GetAccessToken();

                if (accessToken == null)
                {
                    SystemLog.Instance.Error($"CloudService.UpdateUserProfile: No Access Token.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.USER_PROFILE_SYNC_ERROR);
                    return false;
                }

                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.UpdateUserProfile: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.USER_PROFILE_SYNC_ERROR);
                    return false;
                }

                var deviceId = DependencyService.Get<IDeviceInfo>().Id;
                // A stored value that cannot be parsed throws FormatException here, which the
                // Flurl handlers below do not catch.
                var lastSyncDate = GetLastSyncDate(SyncConstants.USER_PROFILE_LAST_SYNC_DATE);
                var url = $"{MERCURY_CLOUD_URL}/UserProfileService/v1/UserProfiles";

                var request = new AddUserProfileRequest
                {
                    DeviceId = deviceId,
                    LastSyncDate = lastSyncDate,
                    Data = new UserProfileData
                    {
                        Email = UserProfile.Email,
                        FirstName = firstName?.Trim() ?? string.Empty,
                        LastName = lastName?.Trim() ?? string.Empty,
                        SpamMe = spamMe,
                        UserId = UserId,
                        Provider = UserProfile.Provider,
                        LastModifiedDate = UserProfile.LastModifiedDate
                    }
                };

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<UserProfileViewModel>();

                UserProfile.FirstName = response?.FirstName ?? string.Empty;
                UserProfile.LastName = response?.LastName ?? string.Empty;
                UserProfile.SpamMe = response?.SpamMe ?? false;
                UserProfile.LastModifiedDate = response?.LastModifiedDate ?? 0;

                SystemLog.Instance.Info($"CloudService.UpdateUserProfile Success.");
                return true;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.UpdateUserProfile msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.USER_PROFILE_SYNC_ERROR); return false; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.UpdateUserProfile msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.USER_PROFILE_SYNC_ERROR); return false; }
        }

        /// <summary>
        /// Returns the Data part of the cloud profile for userId, or null when there is no token,
        /// on a timeout or on an HTTP error, including a not-found status, which Flurl treats as a
        /// failure.
        /// </summary>
        async Task<UserProfileViewModel> GetUserProfileDataById(string userId)
        {
            try
            {
                var accessToken = await GetAccessToken();

                if (accessToken == null)
                {
                    SystemLog.Instance.Error($"CloudService.GetUserProfileDataById ID: No Access Token");
                    return null;
                }

                var url = $"{MERCURY_CLOUD_URL}/UserProfileService/v1/UserProfiles/{userId}";
                var response = await url.WithOAuthBearerToken(accessToken).GetJsonAsync<UserProfileResponse>();

                return response.Data;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.GetUserProfileDataById ID: [{userId}] msg: Request Timeout"); return null; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.GetUserProfileDataById ID: [{userId}] msg: {httpEx.Message}"); return null; }
        }

        /// <summary>
        /// Same flow as SyncPreferredDealers for performance runs; failures send
        /// PERFORMANCE_RUNS_SYNC_ERROR.
        /// </summary>
        public async Task<List<PerformanceRunViewModel>> SyncPerformanceRuns(List<IPerformanceRun> performanceRuns)
        {
            var pruns = new List<PerformanceRunViewModel>();
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncPerformanceRuns: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PERFORMANCE_RUNS_SYNC_ERROR);
                return pruns;
            }

            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncPerformanceRuns: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PERFORMANCE_RUNS_SYNC_ERROR);
                    return pruns;
                }

                var url = $"{MERCURY_CLOUD_URL}/PerformanceRunService/v1/PerformanceRuns/Sync";
                var request = new SyncPerformanceRunsRequest
                {
                    UserId = UserId,
                    DeviceId = _deviceId,
                    Data = PerformanceRunMapper.MapToViewModel(performanceRuns)
                };

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<List<PerformanceRunViewModel>>();

                if (response.Count > 0)
                {
                    pruns = response;
                }
                return pruns;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.PushPreferredDealers msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PERFORMANCE_RUNS_SYNC_ERROR); return pruns; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.PushPreferredDealers msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PERFORMANCE_RUNS_SYNC_ERROR); return pruns; }
        }

        /// <summary>
        /// Same flow for master checklists; failures send CHECKLISTS_SYNC_ERROR.
        /// </summary>
        public async Task<List<ChecklistViewModel>> SyncChecklists(List<IMasterChecklist> checklists)
        {
            var profiles = new List<ChecklistViewModel>();
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncChecklists: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CHECKLISTS_SYNC_ERROR);
                return profiles;
            }

            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncChecklists: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CHECKLISTS_SYNC_ERROR);
                    return profiles;
                }

                var lastSyncDate = GetLastSyncDate(SyncConstants.CHECKLISTS_LAST_SYNC_DATE);
                var url = $"{MERCURY_CLOUD_URL}/ChecklistService/v1/Checklists/Sync";

                var request = new SyncChecklistsRequest
                {
                    UserId = UserId,
                    DeviceId = _deviceId,
                    Data = ChecklistMapper.MapToViewModels(checklists)
                };

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<List<ChecklistViewModel>>();

                if (response.Count > 0)
                {
                    profiles = response;
                }
                return profiles;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncChecklists msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CHECKLISTS_SYNC_ERROR); return profiles; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncChecklists msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CHECKLISTS_SYNC_ERROR); return profiles; }
        }

        /// <summary>
        /// Same flow for day checklists; failures send the same CHECKLISTS_SYNC_ERROR message as
        /// SyncChecklists, so a subscriber cannot tell which of the two failed.
        /// </summary>
        public async Task<List<DayChecklistViewModel>> SyncDayChecklists(List<IDayChecklist> lists)
        {
            var profiles = new List<DayChecklistViewModel>();
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncDayChecklists: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CHECKLISTS_SYNC_ERROR);
                return profiles;
            }

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncDayChecklists: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CHECKLISTS_SYNC_ERROR);
                    return profiles;
                }

                var lastSyncDate = GetLastSyncDate(SyncConstants.DAY_CHECKLISTS_LAST_SYNC_DATE);
                var url = $"{MERCURY_CLOUD_URL}/DayChecklistService/v1/DayChecklists/Sync";

                var request = new SyncDayChecklistsRequest
                {
                    UserId = UserId,
                    DeviceId = _deviceId,
                    Data = ChecklistMapper.MapToViewModels(lists)
                };

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<List<DayChecklistViewModel>>();

                if (response.Count > 0)
                {
                    profiles = response;
                }
                return profiles;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncDayChecklists msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CHECKLISTS_SYNC_ERROR); return profiles; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncDayChecklists msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CHECKLISTS_SYNC_ERROR); return profiles; }
        }

        /// <summary>
        /// Sends the local settings with the stored last sync date and returns the cloud's
        /// settings, or null on any handled failure, which also sends CONFIGURATION_SYNC_ERROR.
        /// Every selection except Language is sent as its ToString text.
        /// </summary>
        public async Task<SettingsViewModel> SyncUserSettings(IUserSettings settings)
        {
            SettingsViewModel userSettings = null;
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncUserSettings: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CONFIGURATION_SYNC_ERROR);
                return userSettings;
            }

            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncUserSettings: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CONFIGURATION_SYNC_ERROR);
                    return userSettings;
                }

                var lastSyncDate = GetLastSyncDate(SyncConstants.CONFIGURATION_LAST_SYNC_DATE);
                var url = $"{MERCURY_CLOUD_URL}/ConfigurationService/v1/Settings/Sync";

                var request = new SyncSettingRequest
                {
                    UserId = UserId,
                    DeviceId = _deviceId,
                    LastSyncDate = lastSyncDate,
                    Data = new SettingsViewModel
                    {
                        Language = settings.LanguageSelection,
                        Sound = settings.SoundsSelection.ToString(),
                        SpeedUnits = settings.SpeedUnitsSelection.ToString(),
                        DistanceUnits = settings.DistanceUnitsSelection.ToString(),
                        VolumeUnits = settings.VolumeUnitsSelection.ToString(),
                        FuelEconomyUnits = settings.FuelEconomyUnitsSelection.ToString(),
                        UnitsOfMeasure = settings.UnitsOfMeasureSelection.ToString(),
                        AutoSync = settings.AutoSyncSelection.ToString(),
                        EasyConnect = settings.EasyConnectSelection.ToString(),
                        LastModifiedDate = settings.LastModifiedDate,
                    }
                };

                var response = await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<SettingsViewModel>();

                if (response != null)
                {
                    userSettings = response;
                }
                return userSettings;
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncUserSettings msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CONFIGURATION_SYNC_ERROR); return userSettings; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncUserSettings msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.CONFIGURATION_SYNC_ERROR); return userSettings; }
        }

        /// <summary>
        /// Sends the six moment kinds in one request and returns the cloud reply as it is. It
        /// returns null, not an empty object, when the token is missing, the device is offline or
        /// the call fails, after sending MOMENTS_SYNC_ERROR.
        /// </summary>
        public async Task<UserMomentsResponse> SyncMoments(List<IFishMoment> fish, List<IMoment> geo, List<IHazardMoment> haz, List<IPhotoMoment> photo, List<ISpeedMoment> speed, List<IFuelMoment> fuel)
        {
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                SystemLog.Instance.Error($"CloudService.SyncMoments: No Access Token.");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.MOMENTS_SYNC_ERROR);
                return null;
            }

            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SyncMoments: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.MOMENTS_SYNC_ERROR);
                    return null;
                }

                var lastSyncDate = GetLastSyncDate(SyncConstants.MOMENTS_LAST_SYNC_DATE);
                var url = $"{MERCURY_CLOUD_URL}/MomentService/v1/Moments/Sync";

                var request = new SyncMomentsRequest
                {
                    UserId = UserId,
                    DeviceId = _deviceId,
                    FishMoments = MomentMapper.MapToViewModels(fish),
                    GeoMoments = MomentMapper.MapToViewModels(geo),
                    HazardMoments = MomentMapper.MapToViewModels(haz),
                    PhotoMoments = MomentMapper.MapToViewModels(photo),
                    SpeedMoments = MomentMapper.MapToViewModels(speed),
                    FuelMoments = MomentMapper.MapToViewModels(fuel)
                };

                return await url.WithOAuthBearerToken(accessToken).PostJsonAsync(request).ReceiveJson<UserMomentsResponse>();
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.SyncMoments msg: Request Timeout"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.MOMENTS_SYNC_ERROR); return null; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.SyncMoments msg: {httpEx.Message}"); MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.MOMENTS_SYNC_ERROR); return null; }
        }
        #endregion

        #region Update Cloud Methods
        /// <summary>
        /// Asks the update service about build APP_VERSION without a token; it returns null
        /// offline, on a timeout or on an HTTP error, so null means no answer as well as no data.
        /// </summary>
        public async Task<UpdateCheckResponse> CheckForUpdates()
        {
            try
            {
                if(!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error($"CloudService.CheckForUpdates msg: No Internet connection detected.");
                    return null;
                }

                var query = $"{MERCURY_CLOUD_URL}/UpdateService/v1/Updates/{APP_VERSION}";
                return await query.GetJsonAsync<UpdateCheckResponse>();
            }
            catch (FlurlHttpTimeoutException) { SystemLog.Instance.Error($"CloudService.CheckForUpdates msg: Request Timeout"); return null; }
            catch (FlurlHttpException httpEx) { SystemLog.Instance.Error($"CloudService.CheckForUpdates msg: {httpEx.Message}"); return null; }
            
        }
        #endregion Update Cloud Methods

        #region PUSH Methods
        /// <summary>
        /// Saves the token and platform in SecureStorage first, so UpdatePush and CheckPushToken
        /// can use them even if registration then fails. Without an App Center install id nothing
        /// is sent and false is returned. Otherwise the payload carries a language tag such as
        /// lang_de and, when GetMetadata returns one, a metadata object, and the result of
        /// SendPushMessage is returned.
        /// </summary>
        public async Task<bool> RegisterForPush(string token, PushPlatform pushPlatform)
        {
            await SecureStorage.SetAsync("PUSH_TOKEN", token);
            await SecureStorage.SetAsync("PUSH_PLATFORM", pushPlatform.ToString());

            var installId = await Microsoft.AppCenter.AppCenter.GetInstallIdAsync();

            if (installId.HasValue)
            {
                var languageCulture = DependencyService.Get<ILocalize>().GetLanguageAndCulture();
                // Falls back to en when the culture gives no language part.
                var lang = languageCulture.Item1?.ToLower() ?? "en";
                var metadata = await GetMetadata();

                // Anonymous types have a fixed shape, so two are built: without metadata the field
                // is left out of the JSON instead of being sent as null.
                var request = metadata == null
                    ? (object)new
                    {
                        appName = "VVM",
                        appSecret = MERCURY_PUSH_REG_TOKEN,
                        platform = pushPlatform.ToString(),
                        installId,
                        pushChannel = token,
                        tags = new List<string> { $"lang_{lang}" }
                    }
                    : new
                    {
                        appName = "VVM",
                        appSecret = MERCURY_PUSH_REG_TOKEN,
                        platform = pushPlatform.ToString(),
                        installId,
                        pushChannel = token,
                        tags = new List<string> { $"lang_{lang}" },
                        metadata
                    };
                return await SendPushMessage(request, installId.Value);
            }

            SystemLog.Instance.Error($"CloudService.RegisterForPush msg: Install Id is NULL! Cannot register for PUSH!");
            return false;
        }

        /// <summary>
        /// Re-sends the registration with the stored token and platform text and a fresh language
        /// tag and metadata; if nothing was stored, token and platform go out as null. The same
        /// install id rule as RegisterForPush applies.
        /// </summary>
        public async Task<bool> UpdatePush()
        {
            var token = await SecureStorage.GetAsync("PUSH_TOKEN");
            var pushPlatform = await SecureStorage.GetAsync("PUSH_PLATFORM");

            var installId = await Microsoft.AppCenter.AppCenter.GetInstallIdAsync();

            if (installId.HasValue)
            {
                var languageCulture = DependencyService.Get<ILocalize>().GetLanguageAndCulture();
                var lang = languageCulture.Item1?.ToLower() ?? "en";
                var metadata = await GetMetadata();

                var request = metadata == null
                    ? (object)new
                    {
                        appName = "VVM",
                        appSecret = MERCURY_PUSH_REG_TOKEN,
                        platform = pushPlatform,
                        installId,
                        pushChannel = token,
                        tags = new List<string> { $"lang_{lang}" }
                    }
                    : new
                    {
                        appName = "VVM",
                        appSecret = MERCURY_PUSH_REG_TOKEN,
                        platform = pushPlatform,
                        installId,
                        pushChannel = token,
                        tags = new List<string> { $"lang_{lang}" },
                        metadata
                    };
                return await SendPushMessage(request, installId.Value);
            }

            SystemLog.Instance.Error($"CloudService.UpdatePush msg: Install Id is NULL! Cannot update PUSH language tag!");
            return false;
        }

        /// <summary>
        /// Builds the optional metadata from the current position and the comma-joined engine
        /// serials, storing both in SecureStorage as the values CheckPushToken later compares. The
        /// serial string is stored every time, even when empty, the location only when it is used.
        /// Latitude and longitude both 0 count as no fix, so the result is null, engines only,
        /// location only, or both.
        /// </summary>
        async Task<object> GetMetadata()
        {
            var location = GetPushRegistrationLocation();
            var engineSerial = GetPushRegistrationEngineSerialString();

            await SecureStorage.SetAsync("PUSH_REG_ENG_SERIAL", engineSerial);

            var useLocation = !(location.Latitude == 0 && location.Longitude == 0);

            if(!useLocation)
            {
                if (string.IsNullOrEmpty(engineSerial)) { return null; }
                return new { engines = engineSerial };
            }

            // Invariant formatting gives a string such as 44.52,-88.01, which
            // PushRegistrationLocationChangedAsync splits on the comma and parses back with
            // invariant culture; a comma decimal separator would break that split.
            var locationText = string.Format(CultureInfo.InvariantCulture, "{0},{1}", location.Latitude, location.Longitude);
            await SecureStorage.SetAsync("PUSH_REG_LOCATION", locationText);
            return string.IsNullOrEmpty(engineSerial) ?
                (object)new { location = locationText } :
                new { location = locationText, engines = engineSerial };
        }

        /// <summary>
        /// Posts the payload to the device-registration endpoint without a bearer token. Only
        /// status 200 counts as success and stores PUSH_REG_SUCCESS as true; other statuses,
        /// timeouts and HTTP errors store false, which makes CheckPushToken register again next
        /// time. Offline it returns false and sends REGISTER_FOR_PUSH_NOTIFICATIONS_ERROR without
        /// changing the stored result.
        /// </summary>
        async Task<bool> SendPushMessage(object request, Guid installId)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.SendPushMessage: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.REGISTER_FOR_PUSH_NOTIFICATIONS_ERROR);
                    return false;
                }

                var url = $"{MERCURY_PUSH_REG_URL}/api/MobileApp/device-registration";
                var response = await url.PostJsonAsync(request);
                var result = response.StatusCode;

                if (result == System.Net.HttpStatusCode.OK)
                {
                    SystemLog.Instance.Info($"CloudService.SendPushMessage Success. {installId}");
                    Analytics.TrackEvent("CloudService.SendPushMessage Success", new Dictionary<string, string> { { "installId", installId.ToString() } });
                    await SecureStorage.SetAsync("PUSH_REG_SUCCESS", "true");
                    return true;
                }
                else
                {
                    SystemLog.Instance.Error($"CloudService.SendPushMessage Error {result}.");
                    Analytics.TrackEvent("CloudService.SendPushMessage Error", new Dictionary<string, string> 
                    { 
                        { "installId", installId.ToString() },
                        { "error", result.ToString() },
                    });
                    await SecureStorage.SetAsync("PUSH_REG_SUCCESS", "false");
                    return false;
                }
            }
            catch (FlurlHttpTimeoutException) 
            { 
                SystemLog.Instance.Error($"CloudService.SendPushMessage msg: Request Timeout"); 
                await SecureStorage.SetAsync("PUSH_REG_SUCCESS", "false");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.REGISTER_FOR_PUSH_NOTIFICATIONS_ERROR);
                return false;
            }
            catch (FlurlHttpException httpEx) 
            { 
                SystemLog.Instance.Error($"CloudService.SendPushMessage msg: {httpEx.Message}"); 
                await SecureStorage.SetAsync("PUSH_REG_SUCCESS", "false");
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.REGISTER_FOR_PUSH_NOTIFICATIONS_ERROR);
                return false;
            }
        }

        /// <summary>
        /// Reports that a notification was read or acted on, with the action as responseId, the UTC
        /// read time in round-trip format and the install id, which can be null. The token is
        /// appended to the query string as given. Only 200 returns true; offline, timeouts and HTTP
        /// errors also send PUSH_NOTIFICATION_RECEIPT_ERROR.
        /// </summary>
        public async Task<bool> PushReadReciept(int pushNotificationId, string action, string token)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("CloudService.PushReadReciept: No Internet connection detected.");
                    MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PUSH_NOTIFICATION_RECEIPT_ERROR);
                    return false;
                }

                var installId = await Microsoft.AppCenter.AppCenter.GetInstallIdAsync();

                var request = new
                {
                    pushNotificationId,
                    readDateTime = DateTime.UtcNow.ToString("o"),
                    installId,
                    responseId = action
                };

                string url = MERCURY_PUSH_REG_URL + "/api/MobileApp/read-receipt?token=";
                var response = await (url + token).PostJsonAsync(request);
                var result = response.StatusCode;

                if (result == HttpStatusCode.OK)
                {
                    SystemLog.Instance.Info($"CloudService.PushReadReciept Success. {pushNotificationId} {action} {installId}");
                    return true;
                }
                else
                {
                    SystemLog.Instance.Error($"CloudService.PushReadReciept Error {result}.");
                    return false;
                }
            }
            catch (FlurlHttpTimeoutException) 
            { 
                SystemLog.Instance.Error($"CloudService.PushReadReciept msg: Request Timeout"); 
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PUSH_NOTIFICATION_RECEIPT_ERROR);
                return false;
            }
            catch (FlurlHttpException httpEx) 
            { 
                SystemLog.Instance.Error($"CloudService.PushReadReciept msg: {httpEx.Message}"); 
                MessagingCenter.Send(this as ISyncErrorSender, SyncConstants.PUSH_NOTIFICATION_RECEIPT_ERROR);
                return false;
            }
        }

        /// <summary>
        /// Decides whether to register again, in two steps that can each call RegisterForPush; an
        /// empty token stops at once.
        /// </summary>
        public async Task CheckPushToken(string token, PushPlatform platform)
        {
            if (string.IsNullOrEmpty(token))
            {
                SystemLog.Instance.Error($"CloudService.CheckPushToken - No token to register.");
                return;
            }

            var savedToken = await SecureStorage.GetAsync("PUSH_TOKEN");
            SystemLog.Instance.Debug("CloudService.CheckPushToken: Firebase saved token recovered");
            var regSuccess = await SecureStorage.GetAsync("PUSH_REG_SUCCESS");

            // First step: a token that differs from the saved one, or a last registration not
            // known to have succeeded, registers.
            if (token != savedToken || string.IsNullOrEmpty(regSuccess) || regSuccess == "false")
            {
                await RegisterForPush(token, platform);
            }

            // The second step uses regSuccess as read before the first step. With a stored false
            // the first step already registered and this step is skipped. With true, a changed
            // region or changed engine serials registers, for example after a boat with a serial
            // is added; the engine check runs only when the location check reports no change.
            var update = regSuccess != "false";
            if (update)
            {
                update = await PushRegistrationLocationChangedAsync() || PushRegistrationEngineSerialChanged();
            }

            if (update)
            {
                await RegisterForPush(token, platform);
            }
        }

        /// <summary>
        /// Re-runs CheckPushToken with the saved token, as apns on iOS and fcm on every other
        /// platform; with no saved token CheckPushToken logs and returns.
        /// </summary>
        public async Task CheckPushDataForUpdate()
        {
            var token = await SecureStorage.GetAsync("PUSH_TOKEN");
            if (Device.RuntimePlatform == Device.iOS)
                await CheckPushToken(token, PushPlatform.apns);
            else
                await CheckPushToken(token, PushPlatform.fcm);
        }

        /// <summary>
        /// Position from the location service; the callers treat latitude and longitude both 0 as
        /// having no fix.
        /// </summary>
        Position GetPushRegistrationLocation()
        {
            return DependencyService.Get<ILocationService>().GetCurrentPosition();
        }

        /// <summary>
        /// Joins with commas the non-blank serials of engines 1 to NumberOfEngines of each profile,
        /// in profile and engine order; boats with serials A1, B2 and C3 give A1,B2,C3, and no
        /// serials give an empty string. Reordered profiles change the string and so count as a
        /// change.
        /// </summary>
        string GetPushRegistrationEngineSerialString()
        {
            var enginesSb = new StringBuilder();
            foreach (var boatProfile in DependencyService.Get<IProfileService>().GetProfiles())
            {
                for (int engineNumber = 1; engineNumber <= boatProfile.NumberOfEngines; ++engineNumber)
                {
                    if (!string.IsNullOrWhiteSpace(boatProfile.GetEngineInfo(engineNumber)?.SerialNumber))
                    {
                        if (enginesSb.Length > 0) enginesSb.Append(",");
                        enginesSb.Append(boatProfile.GetEngineInfo(engineNumber).SerialNumber);
                    }
                }
            }

            return enginesSb.ToString();
        }

        /// <summary>
        /// Reports a change only when the region or country differs. It returns false without a fix
        /// and true when no location was saved. Both positions are reverse-geocoded and compared by
        /// AdminArea and CountryCode; a missing placemark on either side gives false, while any
        /// exception, including a saved value that does not parse, gives true.
        /// </summary>
        async Task<bool> PushRegistrationLocationChangedAsync()
        {
            var newLocation = DependencyService.Get<ILocationService>().GetCurrentPosition();

            // There is no GPS lock yet, cannot determine if the location changed
            if (newLocation.Latitude == 0 && newLocation.Longitude == 0)
                return false;

            // No saved location -- First time "registering"
            var locString = await SecureStorage.GetAsync("PUSH_REG_LOCATION");
            if (string.IsNullOrEmpty(locString)) return true;

            try
            {
                var latLong = locString.Split(',');
                var oldLocation = new Position(double.Parse(latLong[0], CultureInfo.InvariantCulture), double.Parse(latLong[1], CultureInfo.InvariantCulture));
                var newPlacemarks = await Geocoding.GetPlacemarksAsync(newLocation.Latitude, newLocation.Longitude);
                var newPlacemark = newPlacemarks?.FirstOrDefault();
                if (newPlacemark != null)
                {
                    var oldPlacemarks = await Geocoding.GetPlacemarksAsync(oldLocation.Latitude, oldLocation.Longitude);
                    var oldPlacemark = oldPlacemarks?.FirstOrDefault();
                    if (oldPlacemark != null)
                    {
                        if (newPlacemark.AdminArea != oldPlacemark.AdminArea || newPlacemark.CountryCode != oldPlacemark.CountryCode)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Something wrong when trying to get placemarks
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the serial string stored by GetMetadata with the current one, reading the
        /// stored value by blocking on Result. An empty current string returns false even if
        /// serials were saved before, and a missing saved value with current serials returns true.
        /// </summary>
        bool PushRegistrationEngineSerialChanged()
        {
            var oldEnginesString = SecureStorage.GetAsync("PUSH_REG_ENG_SERIAL").Result;
            var newEnginesString = GetPushRegistrationEngineSerialString();

            // User has no boat with an engine serial #
            if (string.IsNullOrEmpty(newEnginesString))
                return false;

            return oldEnginesString != newEnginesString;
        }
        #endregion
    }
}
