/*
 * Builds the profile form in code: every control binds by property name to the
 * UserProfileViewModel set as the page's binding context. The two entries and the switch are
 * two-way bound, so edits go straight back to the view model, and the Save button runs its
 * SaveCommand. The red message label shows the view model's Message, and only while HasError is
 * true. Each time the page appears, a page-view metric is recorded.
 */
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace VesselViewMobile.UI.Features.UserProfile
{
    /// <summary>
    /// The signed-in user's profile: first and last name and the marketing e-mail choice can be
    /// edited and saved; the e-mail address and the sign-in provider are only shown.
    /// </summary>
    public class UserProfilePage : Xamarin.Forms.ContentPage
    {
        public UserProfilePage()
        {
            // Set before any SetBinding below, so every path-only binding resolves against this
            // view model.
            BindingContext = new UserProfileViewModel();
            BackgroundColor = Color.Black;
            // An iOS-only setting that keeps the content inside the safe area.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

            var title = new ExtendedLabel
            {
                Text = AppResources.UserProfile,
                FontSize = 25,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetFontStyle"] as Style
            };

            // These labels use the default one-way Label.Text binding, so the e-mail and provider
            // can only be shown here, not edited.
            var email = Value("Email");
            var provider = Value("RegistrationType");

            var firstName = new Entry { TextColor = Color.White, PlaceholderColor = Color.Gray, Placeholder = "First name" };
            // TwoWay writes each keystroke back to the view model's FirstName; LastName works the
            // same way.
            firstName.SetBinding(Entry.TextProperty, "FirstName", BindingMode.TwoWay);
            var lastName = new Entry { TextColor = Color.White, PlaceholderColor = Color.Gray, Placeholder = "Last name" };
            lastName.SetBinding(Entry.TextProperty, "LastName", BindingMode.TwoWay);

            var optIn = new Switch { HorizontalOptions = LayoutOptions.End };
            optIn.SetBinding(Switch.IsToggledProperty, "MarketingEmailOptIn", BindingMode.TwoWay);
            var optInRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = "Marketing e-mail", TextColor = Color.White, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand }, optIn }
            };

            var message = new Label { TextColor = Color.Red };
            message.SetBinding(Label.TextProperty, "Message");
            // A Message set while HasError is false stays hidden.
            message.SetBinding(IsVisibleProperty, "HasError");

            var save = new ContentViewButton { Text = AppResources.Save };
            save.SetBinding(ContentViewButton.CommandProperty, "SaveCommand");

            // The ScrollView lets the form scroll when the stack is taller than the screen, for
            // example while the keyboard is open.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20, 10),
                    Spacing = 10,
                    Children = { title, email, provider, firstName, lastName, optInRow, message, save }
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs on each appearance, not only the first, so returning to this page
            // records another event.
            MetricsManager.TrackEvent(eEventCategory.Page, "User Profile Page");
        }

        /// <summary>
        /// The label has no source of its own, so its binding uses the page's binding context, the
        /// view model.
        /// </summary>
        static Label Value(string path)
        {
            var label = new Label { TextColor = Color.Gray, FontSize = 16 };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
