using System;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Menu
{
    /// <summary>
    /// The main menu: a header with the greeting and the signed-in e-mail, then one row per menu
    /// entry (a title over a gray description) that runs the view model's handler when tapped.
    /// Profile-dependent rows follow HasProfiles, and the account rows follow the sign-in state.
    /// </summary>
    public class MainMenuView : ContentView
    {
        private readonly MainMenuViewModel _vm;

        public MainMenuView(MainMenuViewModel vm)
        {
            _vm = vm;
            BackgroundColor = Color.FromHex("#FF221E1F");

            var greeting = MenuLabel(22, Color.White);
            greeting.SetBinding(Label.TextProperty, "UserGreeting");
            var email = MenuLabel(14, Color.Gray);
            email.SetBinding(Label.TextProperty, "UserEmail");

            var header = new StackLayout
            {
                BackgroundColor = Color.Black,
                Padding = new Thickness(15, 10),
                Children = { greeting, email }
            };
            // The header is taller while signed in, to fit the e-mail line.
            header.SetBinding(HeightRequestProperty, "MenuHeaderHeight");
            var headerTap = new TapGestureRecognizer();
            headerTap.SetBinding(TapGestureRecognizer.CommandProperty, "MainWebPageTapCommand");
            header.GestureRecognizers.Add(headerTap);

            var items = new StackLayout { Spacing = 0, Padding = new Thickness(15, 0) };
            // The rows follow the order of the view model's menu entries.
            items.Children.Add(Row(AppResources.SavedProfiles, AppResources.ViewSavedProfiles, async () => await _vm.OnSavedProfilesCommandExecute(), "HasProfiles"));
            items.Children.Add(Row(AppResources.ObservedFaults, AppResources.FaultsObservedWhileAppRunning, _vm.OnSavedFaultsCommandExecute, "HasProfiles"));
            items.Children.Add(Row(AppResources.BlockedFaults, AppResources.BlockedFaultsDescription, _vm.OnBlockedFaultsCommandExecute, "HasProfiles"));
            items.Children.Add(Row(AppResources.PreferredDealer, AppResources.MyPreferredDealers, _vm.OnPreferredDealerCommandExecute));
            items.Children.Add(Row(AppResources.Maintenance, AppResources.LogMaintenancePerformed, async () => await _vm.MaintenanceExecuted(), "HasProfiles"));
            items.Children.Add(Row(AppResources.SendFeedback, AppResources.SendFeedbackToDevelopers, _vm.OnFeedbackExecuted));
            items.Children.Add(Row(AppResources.PurchaseModule, AppResources.PurchaseVesselViewMobileModule, _vm.OnPurchaseExecuted));
            items.Children.Add(Row(AppResources.StopTheSpread, AppResources.HelpPreventSpreadOfAIS, _vm.OnAISExecuted));
            items.Children.Add(Row(AppResources.Settings, AppResources.ChangeApplicationSettings, async () => await _vm.OnSettingsExecuted()));
            items.Children.Add(Row(AppResources.TermsOfUse, AppResources.LicenseTermsConditions, _vm.OnTermsExecuted));
            items.Children.Add(Row(AppResources.PrivacyPolicy, AppResources.WhatWeDoWithYourInfo, _vm.OnPrivacyPolicyExecuted));
            items.Children.Add(Row(AppResources.UserProfile, AppResources.EditUserProfile, async () => await _vm.OnUserProfileManagementExecuted(), "IsUserLoggedIn"));

            // Log in or log out, with the texts the view model keeps in step with the sign-in.
            var account = Row(null, null, async () => await _vm.OnAccountManagementExecuted());
            ((Label)account.Children[0]).SetBinding(Label.TextProperty, "LogInOutText");
            ((Label)account.Children[1]).SetBinding(Label.TextProperty, "LogInOutDescText");
            items.Children.Add(account);

            items.Children.Add(Row(AppResources.About, null, async () => await _vm.OnAboutExecuted()));

            var version = MenuLabel(12, Color.Gray);
            version.Margin = new Thickness(0, 10);
            version.SetBinding(Label.TextProperty, "AppVersion");
            items.Children.Add(version);

            Content = new StackLayout
            {
                Spacing = 0,
                Children = { header, new ScrollView { Content = items, VerticalOptions = LayoutOptions.FillAndExpand } }
            };
        }

        /// <summary>
        /// A row shows only while its visibleWhen property (if any) is true; the whole row takes
        /// the tap.
        /// </summary>
        private StackLayout Row(string title, string description, Action tapped, string visibleWhen = null)
        {
            var titleLabel = MenuLabel(18, Color.White);
            titleLabel.Text = title;
            var descriptionLabel = MenuLabel(12, Color.Gray);
            descriptionLabel.Text = description;

            var row = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 8),
                Children = { titleLabel, descriptionLabel, new BoxView { BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 8, 0, 0) } }
            };
            row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(tapped) });

            if (visibleWhen != null)
            {
                row.SetBinding(IsVisibleProperty, visibleWhen);
            }

            return row;
        }

        private static ExtendedLabel MenuLabel(double fontSize, Color color)
        {
            return new ExtendedLabel
            {
                FontSize = fontSize,
                TextColor = color,
                Style = Application.Current.Resources["HandsetFontStyle"] as Style
            };
        }
    }
}
