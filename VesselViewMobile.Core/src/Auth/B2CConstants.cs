/*
 * Holds the Azure AD B2C sign-in settings: tenant, client ids, three policy names, and the scope
 * and authority strings built from them.
 */
namespace VesselViewMobile.Core.Auth
{
   public static class B2CConstants
   {
      public static string Tenant = "your-b2c-tenant";

      public static string ClientID = "YOUR_CLIENT_ID";

      public static string MSAL_ID = "YOUR_MSAL_ID";

      public static string PolicySignUpSignIn = "b2c_1_si_su";

      public static string PolicyEditProfile = "b2c_1_profileeditingpolicy";

      public static string PolicyResetPassword = "b2c_1_pass_res";

      /// <summary>
      /// Static initializers run in declaration order, so AuthorityBase has to stay above the
      /// fields that use it. The derived strings are fixed at type initialization, so reassigning
      /// Tenant or a policy later does not rebuild them.
      /// </summary>
      public static string[] Scopes = new [] { $"https://{Tenant}.onmicrosoft.com/vvmcloud/vvm_access" };

      public static string AuthorityBase = $"https://{Tenant}.b2clogin.com/tfp/{Tenant}.onmicrosoft.com/";

      public static string AuthoritySignInSignUp = $"{AuthorityBase}{PolicySignUpSignIn}/v2.0";

      public static string AuthorityEditProfile = $"{AuthorityBase}{PolicyEditProfile}";

      public static string AuthorityPasswordReset = $"{AuthorityBase}{PolicyResetPassword}";

      public static string IOSKeyChainGroup = "com.microsoft.adalcache";
   }
}
