/*
 * Builds a preview slide: an image sized to the caller's width and height, with a white, centered
 * caption from the resources below it. The two are stacked from the top and wrapped in a ViewBox.
 */
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Preview
{
    public class PreviewView4 : ContentView
    {
        public PreviewView4(double width, double height)
        {
            BackgroundColor = Color.Transparent;

            var header = new Label { XAlign = TextAlignment.Center, TextColor = Color.Black, Text = "GET HARBORLINE DEALERS" };

            // The image's size request comes straight from the constructor arguments.
            var image = new Image { Source = "ID_Preview4.png", WidthRequest = width, HeightRequest = height };
           
            // The caption's explicit settings are local values, so they take precedence over any
            // matching setters in the handset style.
            var tracklabel = new ExtendedLabel
            {
                Text = AppResources.PreviewCreateChecklists,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16.0,
                Margin = new Thickness(30, 0, 30, 0),
                Style = Application.Current.Resources["HandsetFontStyle"] as Style
            };

            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Children =
                {

                    image,
                    tracklabel,

                }
            };


            Content = new ViewBox() { Content = layout };
        }

    }
}
