using System;
using System.Collections.Generic;
using System.Windows.Input;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.About
{
    /// <summary>
    /// View model for the application info page: the app version, the banner link to the main web
    /// page and the social channel links.
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        // The channels' own pages are not known here, so each icon opens the network's site.
        const string MainWebPageUrl = "https://boat-engines.example/en/us/";
        const string TwitterUrl = "https://twitter.com/";
        const string FacebookUrl = "https://www.facebook.com/";
        const string InstagramUrl = "https://www.instagram.com/";
        const string YouTubeUrl = "https://www.youtube.com/";
        const string TumblrUrl = "https://www.tumblr.com/";

        ICommand _mainWebPageTapCommand;
        public ICommand MainWebPageTapCommand
        {
            get => _mainWebPageTapCommand;
            set
            {
                _mainWebPageTapCommand = value;
                OnPropertyChanged(nameof(MainWebPageTapCommand));
            }
        }

        public string AppVersion => string.Format(AppResources.Version, DependencyService.Get<ICloudService>().AppVersion);

        public AboutViewModel()
        {
            MainWebPageTapCommand = new Command(() => OpenLink(MainWebPageUrl));
        }

        public void OnTwitterExecuted()
        {
            OpenLink(TwitterUrl);
        }

        public void OnFacebookExecuted()
        {
            OpenLink(FacebookUrl);
        }

        public void OnInstagramExecuted()
        {
            OpenLink(InstagramUrl);
        }

        public void OnYouTubeExecuted()
        {
            OpenLink(YouTubeUrl);
        }

        public void OnTumblrExecuted()
        {
            OpenLink(TumblrUrl);
        }

        /// <summary>
        /// The event is recorded before the link opens, as the other external links do.
        /// </summary>
        void OpenLink(string url)
        {
            MetricsManager.TrackEvent(eEventCategory.ExternalLink, "External Link Executed", new Dictionary<string, string>
            {
                { "Target", url }
            });
            Device.OpenUri(new Uri(url));
        }
    }
}
