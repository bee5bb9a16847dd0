/*
 * Sign-in, sign-out, profile-edit and password-reset flows, each completing with a UserContext.
 * SetParent takes an untyped parent.
 */
using System.Threading.Tasks;

namespace VesselViewMobile.Core.Auth
{
   public interface IAuthenticationService
   {
      #region Methods
      void SetParent(object parent);
      Task<UserContext> SignInAsync(bool silent = false);
      Task<UserContext> SignOutAsync();
      Task<UserContext> EditProfileAsync();
      Task<UserContext> ResetPasswordAsync();
      #endregion
   }
}
