/*
 * Backs the detail page for a single fault and lets the user ignore or block it, or undo either.
 * The constructor resolves three services from DependencyService, copies the fault's image and its
 * ignored and blocked flags into bindable properties, and wires four commands. Ignore and block
 * first show a ModalAlertPage; only the OK callback changes the profile, clears the opposite
 * state, logs a metric, pops the page and shows a two-second toast. The two remove commands do the
 * same work without a prompt and without checking any result.
 */
using System;
using System.Windows.Input;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Engine.Helpers;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.Core.AppCenter;
using System.Collections.Generic;

using Plugin.Toasts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Faults
{
    public class FaultDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once in the constructor and shared by every command handler; each profile call
        /// passes Fault.FaultKey and Fault.EngineId.
        /// </summary>
        IProfileService _profileService;
        IToastNotificator _toasterService;
        IFaultService _faultService;

        /// <summary>
        /// Plain auto-property with no change notification; it supplies the key, engine id and
        /// short description used by every handler and toast.
        /// </summary>
        public DisplayFault Fault { get; set; }
        /// <summary>
        /// The setter raises PropertyChanged only when the string actually changes, so assigning
        /// the same value twice notifies once.
        /// </summary>
        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                if (value != _imageSource)
                {
                    _imageSource = value;
                    OnPropertyChanged(nameof(ImageSource));
                }
            }
        }
        /// <summary>
        /// Seeded from Fault.IsIgnored and read by the block handler, but never written after a
        /// change; each handler pops the page instead of refreshing these flags.
        /// </summary>
        public bool IsFaultIgnored
        {
            get
            {
                return _faultIgnored;
            }
            set
            {
                if (value != _faultIgnored)
                {
                    _faultIgnored = value;
                    OnPropertyChanged(nameof(IsFaultIgnored));
                }
            }
        }
        public bool IsFaultBlocked
        {
            get
            {
                return _faultBlocked;
            }
            set
            {
                if (value != _faultBlocked)
                {
                    _faultBlocked = value;
                    OnPropertyChanged(nameof(IsFaultBlocked));
                }
            }
        }
        /// <summary>
        /// Unlike the bool properties, the command setters raise PropertyChanged on every
        /// assignment, even when the same instance is set again.
        /// </summary>
        public ICommand IgnoreFaultCommand
        {
            get
            {
                return _ignoreFaultCommand;
            }
            set
            {
                _ignoreFaultCommand = value;
                OnPropertyChanged(nameof(IgnoreFaultCommand));
            }
        }
        public ICommand BlockFaultCommand
        {
            get
            {
                return _blockFaultCommand;
            }
            set
            {
                _blockFaultCommand = value;
                OnPropertyChanged(nameof(BlockFaultCommand));
            }
            
        }
        public ICommand RemoveIgnoredFaultCommand
        {
            get
            {
                return _removeIgnoredFaultCommand;
            }
            set
            {
                _removeIgnoredFaultCommand = value;
                OnPropertyChanged(nameof(RemoveIgnoredFaultCommand));
            }

        }
        public ICommand RemoveBlockedFaultCommand
        {
            get
            {
                return _removeBlockedFaultCommand;
            }
            set
            {
                _removeBlockedFaultCommand = value;
                OnPropertyChanged(nameof(RemoveBlockedFaultCommand));
            }

        }

        string _imageSource;
        bool _faultIgnored;
        bool _faultBlocked;
        ICommand _ignoreFaultCommand;
        ICommand _blockFaultCommand;
        ICommand _removeIgnoredFaultCommand;
        ICommand _removeBlockedFaultCommand;

        /// <summary>
        /// The fault must be non-null because fault.ImageSource is read directly. Services are
        /// resolved before the commands are created, so no handler can run with unset services.
        /// </summary>
        public FaultDetailViewModel(DisplayFault fault)
        {
            _profileService = DependencyService.Get<IProfileService>();
            _toasterService = DependencyService.Get<IToastNotificator>();
            _faultService = DependencyService.Get<IFaultService>();

            this.Fault = fault;
            this.ImageSource = fault.ImageSource;
            // Fault was assigned just above, so Fault.IsIgnored and fault.IsIgnored read the same
            // object.
            this.IsFaultIgnored = Fault.IsIgnored;
            this.IsFaultBlocked = Fault.IsBlocked;
            this.IgnoreFaultCommand = new Command(OnFaultIgnoreCommandExecute);
            this.RemoveIgnoredFaultCommand = new Command(OnRemoveIgnoredFaultCommandExecute);
            this.BlockFaultCommand = new Command(OnFaultBlockCommandExecute);
            this.RemoveBlockedFaultCommand = new Command(OnRemoveBlockedFaultCommandExecute);
        }

        /// <summary>
        /// Prompts for ignored fault confirmation. If okay, adds fault to profile and closes the page
        /// </summary>
        private async void OnFaultIgnoreCommandExecute()
        {
            // IsBusy goes true before the prompt. Only the Cancel callback sets it back to false;
            // the OK path leaves the page instead.
            IsBusy = true;

            // Prompt first
            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                AppResources.AreYouSure,
                AppResources.FaultFutureNotificationsSilenced,
                AppResources.OK,
                async () =>
                {
                    // Removing the block before adding the ignore moves the fault from one list to
                    // the other, rather than leaving it both blocked and ignored.
                    if (IsFaultBlocked)
                    {
                        _profileService.RemoveBlockedFault(Fault.FaultKey, Fault.EngineId);
                    }

                    // The result of the RemoveBlockedFault call above is discarded; only this bool
                    // chooses between the success toast and the error toast.
                    bool success = _profileService.AddIgnoredFault(Fault.FaultKey, Fault.EngineId);
                    if (success)
                    {
                        MetricsManager.TrackEvent(eEventCategory.UiInteractions,
                            "User Action",
                            new Dictionary<string, string> {
                                { "Action", "Fault Ignored" }
                            });

                        // The page is popped before the toast is awaited, so the message appears
                        // over the previous page. Example: ShortDescription "Low oil" plus the
                        // engine name from EngineHelper fill the two format slots.
                        await Application.Current.MainPage.Navigation.PopAsync();
                        await _toasterService.Notify(ToastNotificationType.Success,
                            AppResources.Fault,
                            string.Format(AppResources.FaultNotificationsWillBeIgnoredInFuture, this.Fault.ShortDescription, EngineHelper.GetEngineNameById(Fault.EngineId)),
                            TimeSpan.FromSeconds(2));
                    }
                    else
                    {
                        // A failed add still closes the page; the user sees only the error toast,
                        // and the profile keeps whatever the earlier removal did.
                        await Application.Current.MainPage.Navigation.PopAsync();
                        await _toasterService.Notify(ToastNotificationType.Error,
                            AppResources.Fault,
                            string.Format(AppResources.FaultNotificationsWillNotBeIgnored, this.Fault.ShortDescription, EngineHelper.GetEngineNameById(Fault.EngineId)),
                        TimeSpan.FromSeconds(2));
                    }
                }, AppResources.Cancel, () => { IsBusy = false; }), true);
        }


        /// <summary>
        /// Removes an ignored fault. No confirmation needed
        /// </summary>
        private async void OnRemoveIgnoredFaultCommandExecute()
        {
            // No confirmation and no return value are checked, so this path always ends with the
            // success toast after the page is popped.
            IsBusy = true;

            _profileService.RemoveIgnoredFault(Fault.FaultKey, Fault.EngineId);
            MetricsManager.TrackEvent(eEventCategory.UiInteractions,
                            "User Action",
                            new Dictionary<string, string> {
                                { "Action", "Fault Un-Ignored" }
                            });
            await Application.Current.MainPage.Navigation.PopAsync();
            await _toasterService.Notify(ToastNotificationType.Success,
                AppResources.Fault,
                string.Format(AppResources.FaultNotificationsWillNotBeIgnored, this.Fault.ShortDescription, EngineHelper.GetEngineNameById(Fault.EngineId)),
                TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Prompts for blocked fault confirmation. If okay, adds fault to profile and removes it from the active faults list
        /// </summary>
        private async void OnFaultBlockCommandExecute()
        {
            IsBusy = true;

            // Prompt first
            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                AppResources.AreYouSure,
                AppResources.FaultFutureOccurancesBlocked,
                AppResources.OK,
                async () =>
                {
                    // Mirror of the ignore flow: an ignored fault is removed from the ignored list
                    // before it is added to the blocked list.
                    if (IsFaultIgnored)
                    {
                        _profileService.RemoveIgnoredFault(Fault.FaultKey, Fault.EngineId);
                    }

                    bool success = _profileService.AddBlockedFault(Fault.FaultKey, Fault.EngineId);
                    if (success)
                    {
                        MetricsManager.TrackEvent(eEventCategory.UiInteractions,
                            "User Action",
                            new Dictionary<string, string> {
                                { "Action", "Fault Blocked" }
                            });
                        // Blocking also drops the fault from the active list before FAULT_BLOCKED
                        // is sent with the fault service as sender, so subscribers that react to
                        // the message see the list without this fault.
                        _faultService.RemoveActiveFault(Fault.FaultKey, Fault.EngineId);
                        MessagingCenter.Send<IFaultService>(_faultService, FaultConstants.FAULT_BLOCKED);

                        await Application.Current.MainPage.Navigation.PopAsync();
                        await _toasterService.Notify(ToastNotificationType.Success,
                            AppResources.Fault,
                            string.Format(AppResources.FaultWillBeBlockedInFuture, Fault.ShortDescription, EngineHelper.GetEngineNameById(Fault.EngineId)),
                            TimeSpan.FromSeconds(2));
                    }
                    else
                    {
                        // On failure nothing is removed from the active faults and no message is
                        // sent; the page closes and an error toast names the fault and engine.
                        await Application.Current.MainPage.Navigation.PopAsync();
                        await _toasterService.Notify(ToastNotificationType.Error,
                            AppResources.Fault,
                            string.Format(AppResources.FaultCouldNotBeBlocked, this.Fault.ShortDescription, EngineHelper.GetEngineNameById(Fault.EngineId)),
                        TimeSpan.FromSeconds(2));
                    }
                }, AppResources.Cancel, () => { IsBusy = false; }), true);
        }


        /// <summary>
        /// Removes a blocked fault. No confirmation needed
        /// </summary>
        private async void OnRemoveBlockedFaultCommandExecute()
        {
            IsBusy = true;

            // Like un-ignoring, this trusts the profile call and never restores the fault to the
            // active list that blocking removed it from.
            _profileService.RemoveBlockedFault(Fault.FaultKey, Fault.EngineId);
            MetricsManager.TrackEvent(eEventCategory.UiInteractions,
                            "User Action",
                            new Dictionary<string, string> {
                                { "Action", "Fault Un-Blocked" }
                            });
            await Application.Current.MainPage.Navigation.PopAsync();
            // Uses the same two-second duration and the same two format arguments (short
            // description, engine name) as the other three handlers.
            await _toasterService.Notify(ToastNotificationType.Success,
                AppResources.Fault,
                string.Format(AppResources.FaultWillNotBeBlocked, Fault.ShortDescription, EngineHelper.GetEngineNameById(Fault.EngineId)),
                TimeSpan.FromSeconds(2));
        }
    }
}
