using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Extensions;
using VesselViewMobile.UI.Navigation;

[assembly: XamlResourceId("VesselViewMobile.UI.src.Maintenance.MaintenanceView.xaml", "src/Maintenance/MaintenanceView.xaml", typeof(VesselViewMobile.UI.Features.Maintenance.MaintenanceView))]

namespace VesselViewMobile.UI.Features.Maintenance
{
    [XamlFilePath("Features/Maintenance/MaintenanceView.xaml")]
    public class MaintenanceView : ContentPage
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ContentPage MaintenanceViewContentPage;
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Grid HoursGrid;
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Grid MaintenanceGrid;
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private StackLayout LogButton;
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private StackLayout HistoryButton;

        public MaintenanceView()
        {
            InitializeComponent();

            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) => { OnOrientationChanged(arg); });

            VisualStateManager.GoToState(MaintenanceGrid, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(LogButton, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(HistoryButton, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(HoursGrid,MainNavigationPage.OrientationState);
        }

        void OnOrientationChanged(string state)
        {
            VisualStateManager.GoToState(MaintenanceGrid, state);
            VisualStateManager.GoToState(LogButton, state);
            VisualStateManager.GoToState(HistoryButton, state);
            VisualStateManager.GoToState(HoursGrid, state);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }

        void ListView_OnItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            MetricsManager.TrackEvent(eEventCategory.Page, "Maintenance Detail Page");

            if (Device.RuntimePlatform == "Android" && Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MaintenanceView));
            MaintenanceViewContentPage = this.FindByName<ContentPage>("MaintenanceViewContentPage");
            HoursGrid = this.FindByName<Grid>("HoursGrid");
            MaintenanceGrid = this.FindByName<Grid>("MaintenanceGrid");
            LogButton = this.FindByName<StackLayout>("LogButton");
            HistoryButton = this.FindByName<StackLayout>("HistoryButton");
        }
    }
}
