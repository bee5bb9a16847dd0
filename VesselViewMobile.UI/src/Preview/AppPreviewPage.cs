/*
 * Builds the guest preview screen in code, on a black page without a navigation bar: a carousel
 * over the view model's Pages, page dots under it, and a log-in button and a later button, stacked
 * top to bottom. The page creates its own AppPreviewViewModel, and every control gets its data and
 * its actions only through bindings to it.
 */
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Preview
{
    /// <summary>
    /// The preview a guest sees at start: swipeable preview pages with dots under them, and
    /// buttons to log in or to continue without an account.
    /// </summary>
    public class AppPreviewPage : ContentPage
    {
        public AppPreviewPage()
        {
            BindingContext = new AppPreviewViewModel();
            BackgroundColor = Color.Black;
            NavigationPage.SetHasNavigationBar(this, false);

            var carousel = new CarouselLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(DynamicTemplateLayout))
            };
            carousel.SetBinding(CarouselLayout.ItemsSourceProperty, "Pages");
            // TwoWay lets the carousel write the page the user swipes to back into CurrentPage.
            // The dots read that property, so they follow the carousel only through the view
            // model.
            carousel.SetBinding(CarouselLayout.SelectedItemProperty, "CurrentPage", BindingMode.TwoWay);

            var dots = new PagerIndicatorDots { HorizontalOptions = LayoutOptions.Center };
            dots.SetBinding(PagerIndicatorDots.ItemsSourceProperty, "Pages");
            dots.SetBinding(PagerIndicatorDots.SelectedItemProperty, "CurrentPage");

            var login = new ContentViewButton { Text = AppResources.LogInButton, Margin = new Thickness(20, 0) };
            login.SetBinding(ContentViewButton.CommandProperty, "LoginCommand");
            var skip = new ContentViewButton { Text = AppResources.Later, Margin = new Thickness(20, 0) };
            skip.SetBinding(ContentViewButton.CommandProperty, "SkipCommand");

            Content = new StackLayout
            {
                Padding = new Thickness(0, 20),
                Children = { carousel, dots, login, skip }
            };
        }
    }
}
