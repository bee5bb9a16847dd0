/*
 * Shows one maintenance log entry and lets the user edit it or soft-delete it. The page binds
 * directly to the entry. Its Edit button seeds a MaintenanceEditViewModel from the entry and
 * pushes EditMaintenanceView. Delete asks for confirmation in a popup first. On save, the view
 * model checks the entered hours against the engine's current runtime, writes a new duplicate
 * entry with the edited values, announces it through MessagingCenter, pops the edit page, syncs
 * boat profiles when the user is signed in and shows a toast.
 */
using System;
using System.Windows.Input;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.Maintenance;
using VesselViewMobile.UI.ViewModels;
using GenericDataAccess;
using Plugin.Toasts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History.EventDetails
{
    public partial class MaintenanceDetailPage
    {
        public MaintenanceDetailPage(IMaintenanceLogEntry log)
        {
            // The binding context is set before InitializeComponent, so the bindings that call
            // creates already have the entry as their source.
            BindingContext = log;
            InitializeComponent();
            // The view model gets its own date, hours-as-text and notes values, so edits stay on
            // the view model until SaveEditExecuted builds a new entry from them.
            EditButton.Command = new Command(async () =>
            {
                // LocalDateTime applies the stored offset and gives the local clock time.
                MaintenanceEditViewModel viewModel = new MaintenanceEditViewModel()
                {
                LogEntry = log,
				EditableDate = log.DateOfService.LocalDateTime,
                EditableHours = log.HoursAtService.ToString(),
                EditableNotes = log.Notes
                };
                EditMaintenanceView page = new EditMaintenanceView();
                page.BindingContext = viewModel;
                await Application.Current.MainPage.Navigation.PushAsync(page);
            });
            DeleteButton.Command = new Command(async () =>
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Delete, AppResources.AreYouSure, AppResources.Delete, async () =>
                {
                    // The entry is flagged as deleted and not synced rather than removed. The
                    // detail page is then popped and "maintenance deleted" is sent with this page
                    // as sender.
                    log.SetIsDeleted(true);
                    log.SetIsSynced(false);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    MessagingCenter.Send<MaintenanceDetailPage>(this, "maintenance deleted");
                }, AppResources.Cancel));
            });
        }

        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises ItemSelected again with a null item, and this
            // early return makes that second call do nothing; clearing the selection keeps a
            // tapped row from staying highlighted.
            if (e.SelectedItem == null)
            {
                return;
            }

            ((ListView) sender).SelectedItem = null;
        }
    }

	/// <summary>
	/// Holds the editable values of one maintenance entry for EditMaintenanceView and turns a save
	/// into a new duplicate entry.
	/// </summary>
	public class MaintenanceEditViewModel : BaseViewModel
	{
		/// <summary>
		/// The entry being edited. SaveEditExecuted reads its profile and engine ids and passes it
		/// to the factory as the source of the duplicate.
		/// </summary>
		public IMaintenanceLogEntry LogEntry { get; set; }

        private DateTime _editableDate;
		public DateTime EditableDate
		{
			get
			{
				return _editableDate;
			}
			set
			{
				// The incoming value gets the stored time of day added to it, so a picker that
				// supplies a date at midnight keeps the time already chosen: a stored 14:30 plus a
				// picked date at 00:00 gives that date at 14:30. On the first assignment the field
				// is default with time 00:00, so the value is kept as passed.
				_editableDate = value.Add(EditableTime);
				OnPropertyChanged("EditableDate");
			}
		}

		private string _editableHours;
		public string EditableHours
		{
			get
			{
				return _editableHours;
			}
			set
			{
				_editableHours = value;
				OnPropertyChanged("EditableHours");
			}
		}

		private string _editableNotes;
		public string EditableNotes
		{
			get
			{
				return _editableNotes;
			}
			set
			{
				_editableNotes = value;
				OnPropertyChanged("EditableNotes");
			}
		}

        public TimeSpan EditableTime
        {
            get { return _editableDate.TimeOfDay; }
            set
            {
                // The time is not stored separately; it is read from and written into
                // _editableDate, replacing only the time part. For example, a date at 14:30 set to
                // 09:15 gives the same date at 09:15. Both properties are raised because both read
                // the same field.
                _editableDate = _editableDate.Date.Add(value);
                OnPropertyChanged("EditableDate");
                OnPropertyChanged("EditableTime");
            }
        }

		public ICommand SaveEditCommand { get; set; }
        public ICommand CancelEditCommand { get; set; }

		public MaintenanceEditViewModel()
		{
            SaveEditCommand = new Command(SaveEditExecuted);
            CancelEditCommand = new Command(CancelEditExecuted);
		}

		/// <summary>
		/// Validates the hours first and returns without saving on any rejection, so the duplicate
		/// is only created from accepted input.
		/// </summary>
		async void SaveEditExecuted(object o)
        {
            int newHours = 0;
            IBoatProfile profile;
            try
            {
                // Hours are rounded to a whole number before the comparison. With a runtime of
                // 100.3, "100.4" becomes 100 and is accepted, while "100.5" becomes 101 and is
                // rejected. Non-numeric text throws FormatException, which is caught below.
                int engineHours = StringToRoundedInt(EditableHours);
                profile = DependencyService.Get<IRepositoryHelper>().GetByKey<IBoatProfile>(LogEntry.ProfileId);
                var engine = profile.GetEngineInfo(LogEntry.EngineId);
                double currentEngineHours = engine.Runtime;

                if(engineHours > currentEngineHours){
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.EditMaintenance, AppResources.CannotExceedCurrentEngineHours, AppResources.OK, null, false));
                    // On rejection the hours field is reset to the engine's current runtime and
                    // nothing is saved.
                    EditableHours = currentEngineHours.ToString();
                    return;
                }
                else
                {
                    newHours = engineHours;
                }
            }
            catch (FormatException)
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.EditMaintenance, AppResources.EngineHoursNotValidFormat, AppResources.OK, null, false));
                return;
            }
            var factory = DependencyService.Get<IDataObjectFactory>();
            // The edit is stored as a new entry built from the original, with the edited date,
            // notes and rounded hours plus the current UTC time in ticks. The original entry is
            // not changed here.
            var duplicatedLogEntry = factory.CreateDuplicateMaintenanceLogEntry(LogEntry, Convert.ToDateTime(EditableDate), EditableNotes, newHours, DateTime.Now.ToUniversalTime().Ticks);

			duplicatedLogEntry.Save();

            // An entry without a cloud profile id takes the cloud id of the profile loaded above.
            if (duplicatedLogEntry.CloudBoatProfileId == null)
            {
                duplicatedLogEntry.SetCloudBoatProfileId(profile.CloudId);
            }

			//Track edited log in metrics
            var metricsData = new System.Collections.Generic.Dictionary<string, string>{
            { "Action", "Maintenace Edited" },
            };
            MetricsManager.TrackEvent(eEventCategory.Workflow, "User Action", metricsData);

            // Subscribers to "new maintenance" receive the duplicate entry, with this view model
            // as sender.
            MessagingCenter.Send(this, "new maintenance", duplicatedLogEntry);

            await Application.Current.MainPage.Navigation.PopAsync();

            // Sync runs only for a signed-in user, and only after the edit page has already been
            // popped.
            if (DependencyService.Get<ICloudService>().IsUserAuthenticated)
            {
                var syncservice = DependencyService.Get<ISyncService>();
                await syncservice.SyncBoatProfiles(false, true, new bool[] { true, false }, syncservice.SyncEngines, syncservice.SyncMaintenance);
            }

            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success, AppResources.Saved, AppResources.MaintenanceEdditSaved, TimeSpan.FromSeconds(2), null, false);

        }

        private int StringToRoundedInt(string input)
        {
            double num = Convert.ToDouble(input);
            return Convert.ToInt32(Math.Round(num, MidpointRounding.AwayFromZero));
        }

		void CancelEditExecuted(object o)
		{
			// Leaves the edit page without saving; nothing on the view model is written back.
			Application.Current.MainPage.Navigation.PopAsync();
		}

	}
}
