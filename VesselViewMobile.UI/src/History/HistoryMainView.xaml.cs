/*
 * Slides a panel of filter buttons in from the right when the show button is tapped, and moves the
 * timeline's top margin to match. The tap handler and SetFilterTranslation share _filterOpen and
 * the hidden offset _translationX, which is recomputed on orientation-change messages from
 * MainNavigationPage. Call Dispose to drop that subscription.
 */
using System;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History
{
	public partial class HistoryMainView : ContentView, IDisposable
	{
	    private bool _filterOpen;
        private double _translationX;
        public HistoryMainView ()
		{
			InitializeComponent ();

			// Must run after InitializeComponent so the panel exists; it starts hidden because
			// _filterOpen is false.
			SetFilterTranslation();

			FilterShowButton.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					if (_filterOpen)
					{
					    FilterButtonsStackLayout.TranslateTo(_translationX, 0, 250);
                        // On close, the timeline moves up 40 units into the space the panel
                        // leaves.
                        MainTimelineView.Margin = new Thickness(0, -40, 0, 10);
                        _filterOpen = false;
                    }
					else
					{
                        FilterButtonsStackLayout.TranslateTo(0, 0, 250);
					    MainTimelineView.Margin = new Thickness(0, 0, 0, 10);
					    _filterOpen = true;
					}
				})
            });

		    MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                SetFilterTranslation();
            });
        }

	    private void SetFilterTranslation()
	    {
	        var deviceinformation = DependencyService.Get<IDeviceInfo>();
	        // Any other platform keeps the previous offset, which starts at 0 and leaves the panel
	        // in view.
	        switch (Device.RuntimePlatform)
	        {
	            case Device.iOS:
	                _translationX = deviceinformation.AppWidth + 100;
	                break;
	            case Device.Android:
	                _translationX = deviceinformation.AppWidth / deviceinformation.Scale;
	                break;
	        }

	        // While the panel is open, only the stored offset changes, and the next close uses it.
	        if (_filterOpen == false)
	        {
	            FilterButtonsStackLayout.TranslationX = _translationX;
            }
	    }

	    public void Dispose()
	    {
	        // Without this, orientation messages keep calling into this view after it is
	        // discarded.
	        MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
	    }
	}
}
