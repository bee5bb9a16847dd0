namespace VesselViewMobile.Core.Auth
{
   /// <summary>
   /// The signed-in account as the authentication service reports it; a new instance is signed
   /// out.
   /// </summary>
   public class UserContext
   {
      public bool IsLoggedOn { get; set; }
      public string UserIdentifier { get; set; }
      public string IdentityProvider { get; set; }
      public string EmailAddress { get; set; }
      public string GivenName { get; set; }
      public string FamilyName { get; set; }
      public string AccessToken { get; set; }
   }
}
