/*
 * Shows one captured moment and lets the user share it, edit it, soft-delete it or open its photo.
 * The constructor binds the page to the SummaryMoment, fills the type-specific area through
 * SetPropertiesFromMoment and wires the buttons. Editing opens a speed-specific editor for speed
 * moments and the moment capture page for all others. When either editor sends "moment edited",
 * the page wraps the edited moment in a new SummaryMoment, rebinds to it and runs
 * SetPropertiesFromMoment again, so that method runs once on creation and again after each edit.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using GenericDataAccess.Moments;
using VesselViewMobile.Core.Media;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.Moment;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

namespace VesselViewMobile.UI.Features.History.EventDetails
{
    public partial class MomentDetailPage
    {
        public MomentDetailPage(SummaryMoment selectedMoment, ICommand share)
        {
            BindingContext = selectedMoment;
            InitializeComponent();
            SetPropertiesFromMoment(selectedMoment);
            // Sharing uses the command supplied by the caller; the page adds no logic of its own
            // to it.
            ShareButton.Command = share;

            EditButton.Command = new Command(async () =>
            {
                // Speed moments get a bare ContentPage with a black background and iOS safe-area
                // insets, hosting EditableSpeedMomentView. Every other moment type goes through
                // MomentCaptureViewModel and MomentCapturePage.
                if (selectedMoment.InnerMoment is ISpeedMoment)
                {
                    ContentPage page = new ContentPage();
                    page.On<iOS>().SetUseSafeArea(true);
                    page.BackgroundColor = Color.Black;
                    page.Content = new EditableSpeedMomentView(selectedMoment.InnerMoment as ISpeedMoment);
                    await Application.Current.MainPage.Navigation.PushAsync(page);
                }
                else
                {
                    MomentCaptureViewModel model = new MomentCaptureViewModel(selectedMoment.InnerMoment);
                    var page = new MomentCapturePage(model);
                    await Application.Current.MainPage.Navigation.PushAsync(page);
                }
            }); 

			DeleteButton.Command = new Command(async () =>
			{
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Delete,
                                                                            AppResources.AreYouSure,
                                                                            AppResources.Delete,
                                                                            async () =>
			{
                // The moment is flagged deleted and not synced instead of being removed. "moment
                // deleted" is sent only after the page has been popped.
                selectedMoment.InnerMoment.SetIsDeleted(true);
                selectedMoment.InnerMoment.SetIsSynced(false);
                await Application.Current.MainPage.Navigation.PopAsync();
                MessagingCenter.Send(this, "moment deleted");
                                                                            }, AppResources.Cancel));
			});

            PhotoTap.Command = new Command(() =>
            {
                // The gallery is opened with the moment's stored image path.
                DependencyService.Get<IMediaService>().OpenInGallery(selectedMoment.InnerMoment.ImagePath);
            });

            // Each editor type sends "moment edited" under its own sender type, so two
            // subscriptions are needed. Unsubscribing first keeps this page from ending up with
            // two handlers for the same sender and message pair.
            MessagingCenter.Unsubscribe<MomentCaptureViewModel, IMoment>(this, "moment edited");
            MessagingCenter.Subscribe<MomentCaptureViewModel, IMoment>(this, "moment edited", (model, args) =>
            {
                // The edited moment replaces the binding context, and the detail controls are
                // rebuilt from it.
                var summary = new SummaryMoment(args);
                this.BindingContext = summary;
                SetPropertiesFromMoment(summary);
            });

            MessagingCenter.Unsubscribe<EditableSpeedMomentView, IMoment>(this, "moment edited");
            MessagingCenter.Subscribe<EditableSpeedMomentView, IMoment>(this, "moment edited", (model, args) =>
            {
                var summary = new SummaryMoment(args);
                this.BindingContext = summary;
                SetPropertiesFromMoment(summary);
            });
        }

        private void SetPropertiesFromMoment(SummaryMoment selectedMoment)
        {
            // The "f" pattern gives the long date with a short time, formatted with the culture
            // that ILocalize reports.
            TimeStampLabel.Text = selectedMoment.InnerMoment.TimeStampLocal.ToString("f", DateTimeFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()));

            // Only the first matching interface is used, so a moment implementing several of these
            // is shown as the earliest one in this chain. A moment matching none leaves the
            // current controls as they are.
            if (selectedMoment.InnerMoment is IHazardMoment)
            {
                IHazardMoment hazardMoment = selectedMoment.InnerMoment as IHazardMoment;

                MomentDetail_Hazard hazardDetail = new MomentDetail_Hazard
                {
                    BindingContext = hazardMoment,
                };

                // The hazard list holds a single item built from the moment's buoy icon and text.
                hazardDetail.Hazard.ItemsSource = new System.Collections.Generic.List<VesselViewMobile.UI.Features.Moment.Hazard>
                {
                    new VesselViewMobile.UI.Features.Moment.Hazard(hazardMoment.BuoyIcon, hazardMoment.BuoyText)
                };

                this.TypeSpecificAdditionalControls.Content = hazardDetail;
            }
            else if (selectedMoment.InnerMoment is ISpeedMoment)
            {
                // Speed moments replace the whole content area instead of using
                // TypeSpecificAdditionalControls: ContentGrid is hidden and SpeedGrid shows the
                // share view.
                SpeedMomentShareView speedMomentDetailView = new SpeedMomentShareView(selectedMoment.InnerMoment, false);
                this.SpeedGrid.Content = speedMomentDetailView;
                this.ContentGrid.IsVisible = false;
                this.SpeedGrid.IsVisible = true;
            }
            else if (selectedMoment.InnerMoment is IFishMoment)
            {
                // Fish, photo and fuel details each bind straight to the inner moment and take the
                // type-specific slot, replacing whatever was there.
                MomentDetail_Fish fishDetail = new MomentDetail_Fish
                {
                    BindingContext = selectedMoment.InnerMoment
                };

                this.TypeSpecificAdditionalControls.Content = fishDetail;
            }
            else if (selectedMoment.InnerMoment is IPhotoMoment)
            {
                MomentDetail_Photo photoMomentDetail = new MomentDetail_Photo
                {
                    BindingContext = selectedMoment.InnerMoment
                };

                this.TypeSpecificAdditionalControls.Content = photoMomentDetail;
            }
            else if (selectedMoment.InnerMoment is IFuelMoment)
            {
                MomentDetail_Fuel fuelMomentDetail = new MomentDetail_Fuel
                {
                    BindingContext = selectedMoment.InnerMoment
                };

                this.TypeSpecificAdditionalControls.Content = fuelMomentDetail;
            }


        }
    }

}
