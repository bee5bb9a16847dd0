// Stands in for the B2C sign-in service: one local user named by settings, signed in with a token the cloud stand-in accepts.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using VesselViewMobile.Core.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(SignIn.LocalAuthenticationService))]

namespace SignIn
{
    /// <summary>
    /// The user is VVM_SIGNIN_USER (id), VVM_SIGNIN_GIVEN_NAME, VVM_SIGNIN_FAMILY_NAME and
    /// VVM_SIGNIN_EMAIL. As the phone's account cache does, the signed-in id is kept in the app's
    /// files, so a silent sign-in finds it again after a restart; signing out removes it.
    /// </summary>
    public class LocalAuthenticationService : IAuthenticationService
    {
        const string AccountFile = "signin-account.txt";

        static string AccountPath => Path.Combine(AppStorage.Folder, AccountFile);

        static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public void SetParent(object parent)
        {
        }

        /// <summary>
        /// Interactive: signs the configured user in. Silent: that user when signed in on this
        /// phone, else null (nobody to sign in without asking).
        /// </summary>
        public Task<UserContext> SignInAsync(bool silent = false)
        {
            var user = Setting("VVM_SIGNIN_USER", "local-user");
            if (!silent)
            {
                File.WriteAllText(AccountPath, user);
            }
            else if (!File.Exists(AccountPath) || File.ReadAllText(AccountPath) != user)
            {
                return Task.FromResult<UserContext>(null);
            }
            return Task.FromResult(new UserContext
            {
                IsLoggedOn = true,
                UserIdentifier = user,
                IdentityProvider = "local",
                EmailAddress = Setting("VVM_SIGNIN_EMAIL", user + "@localhost"),
                GivenName = Setting("VVM_SIGNIN_GIVEN_NAME", "Local"),
                FamilyName = Setting("VVM_SIGNIN_FAMILY_NAME", "User"),
                AccessToken = Token(user)
            });
        }

        public Task<UserContext> SignOutAsync()
        {
            File.Delete(AccountPath);
            return Task.FromResult(new UserContext());
        }

        public Task<UserContext> EditProfileAsync()
        {
            return SignInAsync(true);
        }

        /// <summary>
        /// There is no password here; the flow ends signed in, as a finished reset does.
        /// </summary>
        public Task<UserContext> ResetPasswordAsync()
        {
            return SignInAsync(false);
        }

        /// <summary>
        /// "local-&lt;user&gt;", or with VVM_SIGNIN_SECRET set "local-&lt;user&gt;.&lt;hex
        /// HMAC-SHA256 of the user keyed with the secret&gt;", as the cloud stand-in checks it.
        /// </summary>
        static string Token(string user)
        {
            var secret = Environment.GetEnvironmentVariable("VVM_SIGNIN_SECRET");
            if (string.IsNullOrEmpty(secret))
                return "local-" + user;
            return "local-" + user + "." + Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(user)));
        }
    }
}
