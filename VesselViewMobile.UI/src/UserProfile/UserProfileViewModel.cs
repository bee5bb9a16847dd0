/*
 * Backs the user profile screen. The constructor copies the name, email, registration type and
 * marketing opt-in from the cloud service's current profile into bindable properties. SaveCommand
 * sends only the edited names and the opt-in back through that service, so email and registration
 * type are display-only. Every setter raises a change notification unconditionally, even when the
 * value is unchanged. A tap lock stops a second save from starting while one runs. On failure an
 * error message is shown and the page stays, and on success a toast appears and the current page
 * is popped.
 */
using System;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.ViewModels;

namespace VesselViewMobile.UI.Features.UserProfile
{
    public class UserProfileViewModel : BaseViewModel
    {
        string _registrationType;
        public string RegistrationType
        {
            get => _registrationType;
            set
            {
                _registrationType = value;
                OnPropertyChanged("RegistrationType");
            }
        }

        string _firstName;
        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        string _lastName;
        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        string _email;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        bool _marketingEmailOptIn;
        public bool MarketingEmailOptIn
        {
            get => _marketingEmailOptIn;
            set
            {
                _marketingEmailOptIn = value;
                OnPropertyChanged("MarketingEmailOptIn");
            }
        }

        string _message;
        public string Message
        {
            get => _message;
            set { _message = value; OnPropertyChanged("Message"); }
        }

        bool _hasError;
        public bool HasError
        {
            get => _hasError;
            set { _hasError = value; OnPropertyChanged("HasError"); }
        }

        VesselViewMobile.Core.Cloud.ICloudService _cloud;

        System.Windows.Input.ICommand _saveCommand;
        public System.Windows.Input.ICommand SaveCommand
        {
            get => _saveCommand;
            set { _saveCommand = value; OnPropertyChanged("SaveCommand"); }
        }

        public UserProfileViewModel() : base()
        {
            SaveCommand = new Xamarin.Forms.Command(async () => await SaveExecuted());

            // The service is resolved once and kept, and its UserProfile is read straight away, so
            // the service must be registered and hold a profile before this view model is
            // constructed.
            _cloud = Xamarin.Forms.DependencyService.Get<VesselViewMobile.Core.Cloud.ICloudService>();
            Email = _cloud.UserProfile.Email;
            FirstName = _cloud.UserProfile.FirstName;
            LastName = _cloud.UserProfile.LastName;
            RegistrationType = _cloud.UserProvider;
            MarketingEmailOptIn = _cloud.UserProfile.SpamMe;
        }

        async System.Threading.Tasks.Task SaveExecuted()
        {
            // A tap that arrives while the lock is held does nothing and gives no feedback.
            if(this.AcquireTapLock())
            {
                // Clearing the error state first hides any message from an earlier failed save as
                // soon as a new attempt starts.
                HasError = false;
                Message = string.Empty;

                Core.DeviceInfo.SystemLog.Instance.Info("User initiated profile update process.");

                // The timestamp is written in ticks to the shared profile object before the update
                // call, so it stays changed even when the update returns false.
                _cloud.UserProfile.LastModifiedDate = DateTime.UtcNow.Ticks;
                
                if (!await _cloud.UpdateUserProfile(FirstName, LastName, MarketingEmailOptIn))
                {
                    HasError = true;
                    Message = Globalization.Resx.AppResources.AnErrorOccurred;
                    this.ReleaseTapLock();
                }
                else
                {
                    // Each branch releases the lock itself, here before the toast and navigation.
                    this.ReleaseTapLock();

                    Xamarin.Forms.DependencyService.Get<Plugin.Toasts.IToastNotificator>()
                        .Notify(Plugin.Toasts.ToastNotificationType.Success,
                            Globalization.Resx.AppResources.Success,
                            Globalization.Resx.AppResources.Saved,
                            TimeSpan.FromSeconds(2), null);

                    Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                }
            }
        }

    }
}
