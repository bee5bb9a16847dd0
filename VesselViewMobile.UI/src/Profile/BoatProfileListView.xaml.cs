/*
 * Handles taps and deletes on the boat profile list. A tapped profile either becomes the offline
 * profile or opens a read-only detail page. It becomes the offline profile only when no module is
 * connected and the view model is in offline selection mode; the choice is announced through the
 * OFFLINE_PROFILE_SELECTED message before the page pops back. Deleting goes through a confirmation
 * popup. If the profile belongs to the connected module, a second popup asks for a disconnect
 * first. Both delete paths end in RemoveProfile, which has the shared view model delete the
 * profile and reload the list.
 */
using GenericDataAccess.Profile;
using Plugin.Toasts;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Profile
{
    public partial class BoatProfileListView : ContentView, ITapLock
    {
        /// <summary>
        /// This is the same instance the hosting page uses as binding context, so deletes made
        /// through it refresh the bound list.
        /// </summary>
        BoatProfileListViewModel _vm;

        public BoatProfileListView(BoatProfileListViewModel vm)
        {
            _vm = vm;

            InitializeComponent();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The tap lock stops a second tap from starting another navigation while one is
            // running. Each branch releases it once its navigation has been awaited.
            if (this.AcquireTapLock())
            {
                if (((ListView)sender).SelectedItem == null)
                    return;

                IBoatProfile profile = e.SelectedItem as IBoatProfile;

                var _bleService = DependencyService.Get<IBLEService>();

                // Offline selection applies only while no module is connected. With a connection,
                // even in offline selection mode, the tap opens the detail page.
                if (!_bleService.IsModuleConnected && _vm.OfflineSelectionMode)
                {
                    DependencyService.Get<IProfileService>().SetOfflineProfile(profile.Id);
                    MessagingCenter.Send(this, "OFFLINE_PROFILE_SELECTED", profile);
                    await Navigation.PopAsync();
                    this.ReleaseTapLock();
                }
                else
                {
                    BoatProfileReadOnlyPage bpDetailPage = new BoatProfileReadOnlyPage(profile);

                    // clear item selected on list so we don't have item selected when back button is hit
                    ((ListView)sender).SelectedItem = null;

                    await Navigation.PushAsync(bpDetailPage);
                    this.ReleaseTapLock();
                }
            }
        }


        public async void ContextDeleteOnClicked(object sender, EventArgs e)
        {
            var _bleService = DependencyService.Get<IBLEService>();


            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.DeleteProfile, AppResources.AreYouSureYouWantToDeleteThisProfile,
                AppResources.OK, async () =>
                {
                    var targetProfile = (sender as Xamarin.Forms.MenuItem).CommandParameter as IBoatProfile;
                    var currentProfikle = DependencyService.Get<IProfileService>().Current;

                    // A connected module's current profile must be disconnected before it is
                    // deleted. Without a connection, or for any other profile, the profile is
                    // removed straight away.
                    if (_bleService.IsModuleConnected && currentProfikle!= null && currentProfikle.Id.Equals(targetProfile.Id))
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.ProfileInUse, AppResources.YouMustDisconnectInOrderToEditThisProfile,
                            AppResources.Disconnect, async () =>
                            {
                                SystemLog.Instance.Info("BoatProfileListView.ContextDeleteOnClicked : Disconnect from module before deleting it's profile.");
                                // The profile is removed only after the disconnect call has
                                // completed.
                                await _bleService.Disconnect(false, true);

                                RemoveProfile(targetProfile);
                                return;
                            },
                            AppResources.Cancel, null), true);
                    }
                    else
                    {
                        RemoveProfile(targetProfile);
                    }
                },
                AppResources.Cancel, null), true);
        }

        private void RemoveProfile(IBoatProfile targetProfile)
        {
            _vm.RemoveProfile(targetProfile);
            MetricsManager.TrackEvent(eEventCategory.BoatProfile, "User Action", new Dictionary<string, string> { { "Action", "Boat Profile Deleted" } });
        }

        public TapLockVars TapLockVars { get; set; }
    }
}
