using System;

namespace VesselViewMobile.Core.Push
{
    public class Consts
    {
        #region Codes

        /// <summary>
        /// Application code sent with push registration; the constants below are cache store keys.
        /// </summary>
        public const string PUSH_APPLICATION_CODE = "VVM";

        #endregion

        #region Cache Store Keys
        /// <summary>
        /// Push ID
        /// </summary>
        public const string PUSH_TOKEN_STORAGE_NAME = "PUSH_TOKEN";

        /// <summary>
        /// Cache key for the platform saved alongside the push token.
        /// </summary>
        public const string PUSH_PLATFORM_STORAGE_NAME = "PUSH_PLATFORM";

        /// <summary>
        /// Successful registration in Push service
        /// </summary>
        public const string PUSH_REGISTRATION_SUCCESS = "PUSH_REG_SUCCESS";

        /// <summary>
        /// String provided in the mobile account payload in the "Push Notifications Matched Criteria" request
        /// </summary>
        public const string PUSH_REGISTRATION_LOCATION = "PUSH_REG_LOCATION";

        /// <summary>
        /// Engine serial number (dash ignored) provided to the "Push subscription request" request
        /// </summary>
        public const string PUSH_REGISTRATION_ENG_SERIAL = "PUSH_REG_ENG_SERIAL";

		#endregion
    }
}
