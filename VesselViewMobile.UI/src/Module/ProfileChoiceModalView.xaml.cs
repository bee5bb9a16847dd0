/*
 * Offers a choice between picking an existing boat profile and creating a new one, from a view
 * shown inside a popup. Each command of the view model builds its target page, inserts it directly
 * beneath the current top page of the app's main navigation stack, closes the top popup if one is
 * open, and then pops the current page. The new page is therefore revealed in place of the page
 * that opened the choice. Both paths pass the same injected device info on to the page they build.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess.ConnectedModules;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.UI.Features.Maintenance;
using VesselViewMobile.UI.Features.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Module
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileChoiceModalView : ContentView
    {
        public ProfileChoiceModalView()
        {
            InitializeComponent();
        }
    }
    
    public class ProfileChoiceModalViewModel
    {
        /// <summary>
        /// Handed unchanged to whichever profile page a command builds.
        /// </summary>
        private IDeviceInfo _deviceInfo;
        
        public ICommand NewProfileCommand { get; set; }
        
        public ICommand SelectExistingProfileCommand { get; set; }

        public ProfileChoiceModalViewModel(IDeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
            
            SelectExistingProfileCommand = new Command(async () => await OnSelectExistingProfileExecuted());
            
            NewProfileCommand = new Command(async () => await OnNewProfileExecuted());
        }

        private async Task OnSelectExistingProfileExecuted()
        {
            var selectProfilePage = new SelectProfileView
            {
                BindingContext = new BoatProfileViewModel(_deviceInfo)
            };
            
            // Index of the top page, so the stack must hold at least one page; with three pages
            // the index is 2, and the insert puts the new page at position 2 and pushes the old
            // top to 3.
            var index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
            Application.Current.MainPage.Navigation.InsertPageBefore(selectProfilePage, Application.Current.MainPage.Navigation.NavigationStack[index]);

            // The popup is dismissed only when the popup stack holds one.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAsync();
            }
            
            // Popping the old top page leaves the inserted profile page on top.
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        private async Task OnNewProfileExecuted()
        {
            var boatProfilePage = new BoatProfilePage(_deviceInfo);
            var index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
            Application.Current.MainPage.Navigation.InsertPageBefore(boatProfilePage, Application.Current.MainPage.Navigation.NavigationStack[index]);

            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAsync();
            }
            
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
