/*
 * Map pin detail panel whose taps open directions, a phone call or a website. Each tap first logs
 * a POI Pin Action metrics event with its action name, then acts only when the BindingContext is a
 * PoiPinWithPhone. OnBindingContextChanged shows the preferred dealer button only for a DealerPin
 * and calls HeyLookAtMe on it.
 */
using System;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Map;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Map
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class POIDetailPanel : ContentView
	{
		public POIDetailPanel ()
		{
			InitializeComponent ();

			DirectionTap.Tapped += (sender, args) =>
			{
			    MetricsManager.TrackEvent(eEventCategory.POIPin, "POI Pin Action", new System.Collections.Generic.Dictionary<string, string> { {"Action", "Navigate"}});
                if (BindingContext is PoiPinWithPhone pin)
				{
					// Produces "latitude,longitude", e.g. "45.5,-122.6", using the invariant
					// culture's number format.
					var latLong = FormattableString.Invariant($"{pin.Position.Latitude},{pin.Position.Longitude}");
					// The escaped location is used by the Android branch.
					var locationEncoded = Uri.EscapeUriString(pin.Location);

					string nativeLink;
					switch (Device.RuntimePlatform)
					{
						case Device.Android:
							// Android searches for the escaped location and falls back to the
							// coordinates when the location is blank, with the pin title appended
							// in parentheses.
							nativeLink = "geo:0,0?q=" + (string.IsNullOrWhiteSpace(locationEncoded) ? latLong : locationEncoded) + "(" + pin.Title + ")";
							break;

						case Device.iOS:
							// iOS escapes the title and passes the coordinates separately.
							nativeLink = "http://maps.apple.com/?q=" + Uri.EscapeUriString(pin.Title) + "&ll=" + latLong;
							break;

						case Device.UWP:
							nativeLink = "bingmaps:?cp=" + latLong + "&q=" + pin.Title;
							break;
						default:
							nativeLink = string.Empty;
							break;
					}

					Device.OpenUri(new Uri(nativeLink));
				}
			};

			CallTap.Tapped += async (sender, args) =>
			{
			    MetricsManager.TrackEvent(eEventCategory.POIPin, "POI Pin Action", new System.Collections.Generic.Dictionary<string, string> { {"Action", "Call"}});

			    if(BindingContext is PoiPinWithPhone poi)
			    {
			        // Android dials at once. iOS first shows a popup whose Call action dials.
			        // Other platforms do nothing.
			        switch (Device.RuntimePlatform)
			        {
			            case Device.Android:
			                Device.OpenUri(new Uri($"tel:{poi.Phone}"));
			                break;
			            case Device.iOS:
			                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(poi.Phone, "", AppResources.Call,
			                    () => { Device.OpenUri(new Uri($"tel:{poi.Phone}")); }, AppResources.Cancel), true);
			                break;
			        }
			    }
			};

			UrlTap.Tapped += (sender, args) =>
			{
                MetricsManager.TrackEvent(eEventCategory.POIPin, "POI Pin Action", new System.Collections.Generic.Dictionary<string, string> { {"Action", "Website"}});

                if (BindingContext is PoiPinWithPhone pin)
				{
					// A blank or whitespace URL is ignored, so no Uri is built from it.
					if (!string.IsNullOrWhiteSpace(pin.Url))
					{
						Device.OpenUri(new Uri(pin.Url));
					}
				}
			};

		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Runs on every context change, so the button is hidden again when a different kind of
			// pin is bound.
			if (BindingContext is DealerPin pin)
			{
				PreferredDealerButton.IsVisible = true;
				pin.HeyLookAtMe();
			}
			else
			{
				PreferredDealerButton.IsVisible = false;
			}
		}
	}
}
