/*
 * Shows a full black screen telling the user they must update, with a single button. The button
 * records analytics events and opens the app's store page for the running platform.
 */
using System;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
namespace VesselViewMobile.UI.Features.DeadEnd
{
    public class DeadEndPage : ContentPage
    {
        public DeadEndPage()
        {
            // The label style is fetched from application resources by key; the as cast leaves
            // Style null if that entry is not a Style.
            Label message = new Label()
            {
                Text = Globalization.Resx.AppResources.YouMustUpdate,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 35,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(25, 0),
                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                TextColor = Color.White
            };
            // CenterAndExpand on the stack, together with Center on the label, keeps the message
            // and button grouped in the middle of the screen.
            StackLayout containerStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Black
            };
            ContentViewButton updateButton = new ContentViewButton()
            {
                Text = Globalization.Resx.AppResources.UpdateNow,
                Margin = 20,
                Command = new Command(() =>
                {
                    // send redirect for update to app center analytics
                    MetricsManager.TrackEvent(eEventCategory.userAction, "Redirect For Update");
                    // Every platform other than iOS, Android included, takes the else branch and
                    // opens the second store address. Each branch logs an external-link event
                    // carrying the same target address it then opens.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        MetricsManager.TrackEvent(eEventCategory.externalLink, "External Link Executed", new System.Collections.Generic.Dictionary<string, string>() { { "Target", "https://itunes.apple.com/us/app/vesselview-mobile/id0000000000?mt=8" } });
                        Device.OpenUri(new Uri("https://itunes.apple.com/us/app/vesselview-mobile/id0000000000?mt=8"));
                    }
                    else
                    {
                        MetricsManager.TrackEvent(eEventCategory.externalLink, "External Link Executed", new System.Collections.Generic.Dictionary<string, string>() { { "Target", "https://play.google.com/store/apps/details?id=com.example.vesselviewmobile" } });
                        Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.example.vesselviewmobile"));
                    }
                })
            };

            containerStack.Children.Add(message);
            containerStack.Children.Add(updateButton);

            Content = containerStack;
            BackgroundColor = Color.Black;
        }
    }
}
