using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Menu
{
    /// <summary>
    /// The main menu: a header with the greeting and the signed-in e-mail, then one row per entry
    /// of the view model's MenuItems (a title over a gray description) that runs the entry's
    /// command when tapped, then the version line.
    /// </summary>
    public class MainMenuView : ContentView
    {
        public MainMenuView(MainMenuViewModel vm)
        {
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
            // One row per entry of the view model's menu, which follows HasProfiles and the sign-in.
            var entries = new StackLayout { Spacing = 0 };
            BindableLayout.SetItemTemplate(entries, new DataTemplate(Row));
            entries.SetBinding(BindableLayout.ItemsSourceProperty, "MenuItems");
            items.Children.Add(entries);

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
        /// A row shows an entry's title over its description; the whole row takes the tap.
        /// </summary>
        private StackLayout Row()
        {
            var titleLabel = MenuLabel(18, Color.White);
            titleLabel.SetBinding(Label.TextProperty, "Title");
            var descriptionLabel = MenuLabel(12, Color.Gray);
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            var row = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 8),
                Children = { titleLabel, descriptionLabel, new BoxView { BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 8, 0, 0) } }
            };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            row.GestureRecognizers.Add(tap);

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
