/*
 * Holds the guest preview's state: three preview page view models sized from the screen, the page
 * being shown, and the log-in and skip commands. Each command acts only when AcquireTapLock
 * succeeds and sends a MessagingCenter message on success. It then calls Close, which runs CleanUp
 * on every preview page before popping the top page of the main page's navigation stack.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Preview
{
    /// <summary>
    /// View model for the preview shown to a guest at start: the preview pages of the carousel,
    /// and logging in or skipping, each of which closes the preview and tells the main page.
    /// </summary>
    public class AppPreviewViewModel : BaseViewModel
    {
        ObservableCollection<ICarouselViewModel> _pages;
        public ObservableCollection<ICarouselViewModel> Pages
        {
            get => _pages;
            set
            {
                // Raising the change lets the carousel and the dots rebind when the whole
                // collection is replaced.
                _pages = value;
                OnPropertyChanged(nameof(Pages));
            }
        }

        ICarouselViewModel _currentPage;
        public ICarouselViewModel CurrentPage
        {
            get => _currentPage;
            set => SetObservableProperty(ref _currentPage, value);
        }

        public ICommand LoginCommand { get; }
        public ICommand SkipCommand { get; }

        public AppPreviewViewModel()
        {
            // The preview images are sized to the app's width and half its height; each view
            // scales image and caption together.
            var screen = new ScreenInfo();
            var width = screen.AppWidth;
            var height = screen.AppHeight / 2;

            Pages = new ObservableCollection<ICarouselViewModel>
            {
                new PreviewPage2ViewModel(width, height),
                new PreviewPage3ViewModel(width, height),
                new PreviewPage4ViewModel(width, height)
            };
            // The carousel and the dots start on the first of the three pages.
            CurrentPage = Pages[0];

            // Command runs the async lambda without awaiting it, so Execute returns before the
            // login finishes.
            LoginCommand = new Command(async () => await OnLoginExecuted());
            SkipCommand = new Command(async () => await OnSkipExecuted());
        }

        async Task OnLoginExecuted()
        {
            if (this.AcquireTapLock())
            {
                // The modal activity indicator stays up while the cloud login runs.
                await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator());

                var result = await DependencyService.Get<ICloudService>().LoginAsync();

                // Pops the topmost popup without animation, and only if one is still on the stack.
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    await PopupNavigation.Instance.PopAsync(false);
                }

                if (result.successful)
                {
                    MetricsManager.TrackEvent(eEventCategory.Account, "User Action", new Dictionary<string, string> { { "Action", "Preview Login" } });

                    // Lets the main page connect to the module once it shows again.
                    MessagingCenter.Send(this, "justLoggedIn");
                    await Close();
                }
                else if (result.errorMessage == "error")
                {
                    // Only the "error" result gets this alert; any other failure closes nothing
                    // and shows no message.
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Error, AppResources.LoginAttemptTimedOutCheckInternetConnection, AppResources.OK));
                }

                // The lock is released only after Close or the alert has finished.
                this.ReleaseTapLock();
            }
        }

        async Task OnSkipExecuted()
        {
            if (this.AcquireTapLock())
            {
                MetricsManager.TrackEvent(eEventCategory.Account, "User Action", new Dictionary<string, string> { { "Action", "Preview Login Skipped" } });

                // MessagingCenter delivers this before Close runs, so subscribers get it while the
                // preview is still on the stack.
                MessagingCenter.Send(this, "LOGIN_SKIPPED");
                await Close();

                this.ReleaseTapLock();
            }
        }

        async Task Close()
        {
            foreach (var page in Pages)
            {
                page.CleanUp();
            }

            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
