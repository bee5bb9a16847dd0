/*
 * Switches page 0 of the main carousel between an engine dashboard and an offline view, and feeds
 * the offline view its speed, boat name and navigation commands. The content view is built on
 * first read. ShowCurrentView runs on the main thread whenever active engines change or the module
 * disconnects. It replaces the content only when the kind of view has to change, disposing the old
 * content and its view model first. CleanUp removes all five subscriptions and the content, so it
 * must run before the instance is dropped.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess.Profile;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Features.Module;
using VesselViewMobile.UI.Features.Profile;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Engine
{
    /// <summary>
    /// Page 0 of the main carousel. While a module is connected and engines report, it shows the
    /// engine dashboard for the profile's engine count (bound to an EngineMainBaseViewModel);
    /// otherwise the offline view bound to this view model: GPS speed, a connect button and the
    /// profile chosen for offline use.
    /// </summary>
    public class EngineMainNoConnectionViewModel : BaseViewModel, ICarouselViewModel, IPageSetupCompleteResponder
    {
        private ContentView _current;
        /// <summary>
        /// Holds a value only while the dashboard is shown; ShowCurrentView uses it to tell the
        /// dashboard from the offline view.
        /// </summary>
        private EngineMainBaseViewModel _engineVm;
        private readonly SpeedUnits _speedUnit;
        /// <summary>
        /// Shows "0" until the first location update arrives.
        /// </summary>
        private string _speed = "0";
        private string _boatName;

        public ContentView View
        {
            get
            {
                // Built on first use, so an instance made only to send a message builds no view.
                if (_current == null)
                {
                    _current = new ContentView();
                    // This must come after the assignment, because ShowCurrentView does nothing
                    // while _current is null.
                    ShowCurrentView();
                }
                return _current;
            }
        }

        public bool IsScrollLocked { get; set; }

        public string Speed
        {
            get { return _speed; }
            set { SetObservableProperty(ref _speed, value); }
        }

        public string SpeedUnitsText { get; }

        /// <summary>
        /// The name of the profile used while offline.
        /// </summary>
        public string BoatName
        {
            get { return _boatName; }
            set { SetObservableProperty(ref _boatName, value); }
        }

        public ICommand ConnectCommand { get; }
        public ICommand ProfileCommand { get; }
        public ICommand SpeedTapCommand { get; }

        public EngineMainNoConnectionViewModel()
        {
            // The unit is read once here and is readonly, so this instance keeps the unit that was
            // selected when it was created.
            _speedUnit = DependencyService.Get<IUserSettings>().SpeedUnitsSelection;
            SpeedUnitsText = EngineMainBaseViewModel.GetSpeedUnitText(_speedUnit);
            // Falls back to the localized "none selected" text when there is no current profile.
            BoatName = DependencyService.Get<IProfileService>().Current?.BoatName ?? AppResources.NoneSelected;

            // Each command passes a factory rather than a page, so no page is built when OpenPage
            // refuses the tap.
            ConnectCommand = new Command(async () => await OpenPage(() => new ConnectedModulesListPage()));
            ProfileCommand = new Command(async () => await OpenPage(() => new BoatProfileListPage(true)));
            SpeedTapCommand = new Command(async () => await OpenPage(EngineMainBaseViewModel.CreateSpeedPage));

            SubscribeToMessages();
        }

        private void SubscribeToMessages()
        {
            // The engine page is set up once the channels are: answering lets the engine service
            // turn broadcasting and the fault service on.
            MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, (sender, state) =>
            {
                // The reply is posted to the main thread, and its sender type must be
                // IPageSetupCompleteResponder for subscribers to receive it.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<IPageSetupCompleteResponder>(this, PageSetupCompleteResponder.Message));
            });
            // The payload is ignored, and ShowCurrentView reads connection and engine count from
            // the services again.
            MessagingCenter.Subscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, (sender, payload) =>
            {
                Device.BeginInvokeOnMainThread(ShowCurrentView);
            });
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) =>
            {
                Device.BeginInvokeOnMainThread(ShowCurrentView);
            });
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, (sender, arg) =>
            {
                Speed = EngineMainBaseViewModel.GetSpeedText(arg, _speedUnit);
            });
            MessagingCenter.Subscribe<BoatProfileListView, IBoatProfile>(this, "OFFLINE_PROFILE_SELECTED", (sender, profile) =>
            {
                // Only the name changes here; the engine count is read when the dashboard is
                // built, so a dashboard already on screen keeps its layout.
                BoatName = profile.BoatName;
            });
        }

        /// <summary>
        /// The dashboard is shown only with a module connected and at least one engine reporting.
        /// </summary>
        private void ShowCurrentView()
        {
            // Before View is first read there is no container to fill.
            if (_current == null)
                return;

            // A connected module with zero active engines still gets the offline view.
            bool enginesReporting = DependencyService.Get<IBLEService>().IsModuleConnected
                && DependencyService.Get<IEngineService>().ActiveEngineCount > 0;

            if (enginesReporting)
            {
                // Already showing the dashboard: its view model follows the engines itself.
                if (_engineVm != null)
                    return;

                DisposeContent();
                _engineVm = new EngineMainBaseViewModel();
                // With no profile the count is 1, which gives the single view; 2, 3 or 4 pick the
                // twin, triple or quad view, and any other count (0 or 5, for example) also falls
                // to the single view.
                _current.Content = CreateEngineView(DependencyService.Get<IProfileService>().Current?.NumberOfEngines ?? 1);
                _current.Content.BindingContext = _engineVm;
            }
            else if (!(_current.Content is OfflineProfileView))
            {
                DisposeContent();
                _current.Content = new OfflineProfileView { BindingContext = this };
            }
        }

        private static View CreateEngineView(int numberOfEngines)
        {
            switch (numberOfEngines)
            {
                case 2:
                    return new EngineMainTwinView();
                case 3:
                    return new EngineMainTripleView();
                case 4:
                    return new EngineMainQuadView();
                default:
                    return new EngineMainSingleView();
            }
        }

        private void DisposeContent()
        {
            // The view model is cleaned up first, then the view is disposed if it is disposable
            // and detached from the container.
            _engineVm?.CleanUp();
            _engineVm = null;
            (_current.Content as IDisposable)?.Dispose();
            _current.Content = null;
        }

        private async Task OpenPage(Func<Page> createPage)
        {
            // A tap that arrives while another push holds the lock returns without opening
            // anything.
            if (!this.AcquireTapLock())
                return;

            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(createPage());
            }
            finally
            {
                // The finally block releases the lock even when building or pushing the page
                // throws, so later taps still work.
                this.ReleaseTapLock();
            }
        }

        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE);
            MessagingCenter.Unsubscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
            MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);
            MessagingCenter.Unsubscribe<BoatProfileListView, IBoatProfile>(this, "OFFLINE_PROFILE_SELECTED");
            // DisposeContent dereferences _current, so it is skipped when the view was never
            // built.
            if (_current != null)
                DisposeContent();
        }
    }
}
