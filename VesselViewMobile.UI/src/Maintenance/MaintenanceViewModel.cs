/*
 * Works out, for one engine, how soon each maintenance item is due, loads the work already logged,
 * and saves new log entries. The constructor fixes the engine id, name, hours and log date, builds
 * the three commands, then calls Refresh. Refresh rebuilds MaintenanceItems and LogEntries and
 * resets the hours and notes of the log form. SaveLogExecuted checks the form, saves the entry
 * with its ticked items, then calls Refresh again so the ticks clear and the new entry shows in
 * the history. Each service is fetched through DependencyService at the point of use, not kept in
 * a field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Profile.Maintenance;
using Plugin.Toasts;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Helpers;
using VesselViewMobile.Core.Maintenance;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Maintenance
{
    /// <summary>
    /// One engine of the current profile: what is due when, the work logged so far, and logging
    /// new work. Engine hours come from the caller, else from the running engine, else from the
    /// profile.
    /// </summary>
    public class MaintenanceViewModel : BaseViewModel
    {
        /// <summary>
        /// Drives both the due list built in Refresh and the upper bound SaveLogExecuted puts on
        /// the logged hours.
        /// </summary>
        private double _engineHours;
        private DateTime _logDate;
        /// <summary>
        /// Kept as text because it is edited as typed text; it is parsed to a whole number only at
        /// save.
        /// </summary>
        private string _logHours;
        private string _logNotes;
        private bool _isLogVisible;
        private bool _isHistoryVisible;
        private ObservableCollection<MaintenanceItem> _maintenanceItems;
        private ObservableCollection<IMaintenanceLogEntry> _logEntries;

        /// <summary>
        /// date presets the date of the work to log (a day picked in the calendar); none means now.
        /// </summary>
        public MaintenanceViewModel(int engineId, double? engineHours = null, DateTime? date = null)
        {
            EngineId = engineId;
            EngineName = EngineHelper.GetEngineNameById(engineId);
            // Must be set before Refresh runs, because every interval is computed from it.
            EngineHours = engineHours ?? GetEngineHours(engineId);
            // Refresh never resets LogDate, so a preset or picked date survives a save.
            LogDate = date ?? DateTime.Now;

            // Each tap toggles its own panel and closes the other, so the form and the history are
            // never open together. Tapping the open one again closes it and brings the due list
            // back.
            LogTapCommand = new Command(() =>
            {
                IsHistoryVisible = false;
                IsLogVisible = !IsLogVisible;
            });
            HistoryTapCommand = new Command(() =>
            {
                IsLogVisible = false;
                IsHistoryVisible = !IsHistoryVisible;
            });
            SaveLogCommand = new Command(SaveLogExecuted);

            // Runs last, because it reads EngineId and EngineHours.
            Refresh();
        }

        public int EngineId { get; }

        public string EngineName { get; }

        public double EngineHours
        {
            get { return _engineHours; }
            set
            {
                _engineHours = value;
                OnPropertyChanged(nameof(EngineHours));
            }
        }

        /// <summary>
        /// Per maintenance item: engine hours left to inspection and replacement, the nearer due
        /// date, and the boxes ticked for the work to log.
        /// </summary>
        public ObservableCollection<MaintenanceItem> MaintenanceItems
        {
            get { return _maintenanceItems; }
            set
            {
                _maintenanceItems = value;
                OnPropertyChanged(nameof(MaintenanceItems));
            }
        }

        /// <summary>
        /// The work logged for this engine, newest first.
        /// </summary>
        public ObservableCollection<IMaintenanceLogEntry> LogEntries
        {
            get { return _logEntries; }
            set
            {
                _logEntries = value;
                OnPropertyChanged(nameof(LogEntries));
            }
        }

        public DateTime LogDate
        {
            get { return _logDate; }
            set
            {
                _logDate = value;
                OnPropertyChanged(nameof(LogDate));
            }
        }

        public string LogHours
        {
            get { return _logHours; }
            set
            {
                _logHours = value;
                OnPropertyChanged(nameof(LogHours));
            }
        }

        public string LogNotes
        {
            get { return _logNotes; }
            set
            {
                _logNotes = value;
                OnPropertyChanged(nameof(LogNotes));
            }
        }

        public bool IsLogVisible
        {
            get { return _isLogVisible; }
            set
            {
                _isLogVisible = value;
                OnPropertyChanged(nameof(IsLogVisible));
                // IsStatusVisible depends on both flags, so each of their setters raises its
                // change.
                OnPropertyChanged(nameof(IsStatusVisible));
            }
        }

        public bool IsHistoryVisible
        {
            get { return _isHistoryVisible; }
            set
            {
                _isHistoryVisible = value;
                OnPropertyChanged(nameof(IsHistoryVisible));
                OnPropertyChanged(nameof(IsStatusVisible));
            }
        }

        /// <summary>
        /// The due list shows while neither the log form nor the history is open.
        /// </summary>
        public bool IsStatusVisible => !IsLogVisible && !IsHistoryVisible;

        public ICommand LogTapCommand { get; }

        public ICommand HistoryTapCommand { get; }

        public ICommand SaveLogCommand { get; }

        private static double GetEngineHours(int engineId)
        {
            // Live hours are used only while a module is connected and its current data has an
            // entry for this engine. Otherwise the profile's stored runtime is used, and 0 if
            // there is no profile or engine info.
            if (DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                var data = DependencyService.Get<IEngineService>().GetCurrentEngineData()?.FirstOrDefault(d => d.EngineID == engineId);
                if (data != null)
                {
                    return data.EngineRunTime;
                }
            }

            return DependencyService.Get<IProfileService>().Current?.GetEngineInfo(engineId)?.Runtime ?? 0;
        }

        /// <summary>
        /// Recomputes the due list from the logged work, reloads the history and clears the log
        /// form.
        /// </summary>
        private void Refresh()
        {
            var profile = DependencyService.Get<IProfileService>().Current;

            DependencyService.Get<IInitialData>().CreateInitialMaintenanceData();
            var items = new ObservableCollection<MaintenanceItem>();
            foreach (var interval in MaintenanceIntervalCalculator.GetAllMaintenanceIntervals(EngineHours, EngineId))
            {
                // The nearer of the two calendar intervals gives the due date; -1 has none.
                var days = new[] { interval.InspectCalendarDaysRemaining, interval.ReplaceCalendarDaysRemaining }.Where(d => d != -1).ToList();
                // Worked example: inspection due in 30 days with no replacement interval (-1)
                // gives days [30] and Date today+30. Both -1 gives Date today. Hours rounds away
                // from zero, so 152.5 becomes 153.
                items.Add(new MaintenanceItem
                {
                    MaintenanceType = interval.Item.ShortName,
                    Name = interval.Item.ShortNameLocalized,
                    Date = days.Any() ? DateTime.Today.AddDays(days.Min()) : DateTime.Today,
                    Inspect = interval.InspectEngineHoursRemaining,
                    Replace = interval.ReplaceEngineHoursRemaining,
                    CanBeInspected = interval.Item.InspectInterval != -1,
                    CanBeReplaced = interval.Item.ReplaceInterval != -1,
                    EngineId = EngineId,
                    ProfileId = profile?.Id,
                    Hours = (int)Math.Round(EngineHours, MidpointRounding.AwayFromZero)
                });
            }
            // A new collection is assigned rather than the old one refilled, so one property
            // change rebinds the list.
            MaintenanceItems = items;

            // With no current profile the history is empty and every item's ProfileId is null.
            var logs = profile == null
                ? new List<IMaintenanceLogEntry>()
                : DependencyService.Get<IRepositoryHelper>().GetMaintenanceForEngine(profile.Id, EngineId);
            LogEntries = new ObservableCollection<IMaintenanceLogEntry>(logs.OrderByDescending(l => l.DateOfService));

            // The form is preset to the engine hours, rounded the same way, for example 152.4 to
            // "152".
            LogHours = Math.Round(EngineHours, MidpointRounding.AwayFromZero).ToString();
            LogNotes = null;
        }

        /// <summary>
        /// Hours are rounded like an edited entry's and may not exceed the engine's hours. The entry
        /// and one item record per ticked item are saved, then synced when signed in.
        /// </summary>
        private async void SaveLogExecuted()
        {
            // The lock stops a second save starting while this one awaits popups or the sync. The
            // finally releases it on every path, early returns included.
            if (!this.AcquireTapLock())
            {
                return;
            }

            try
            {
                int hours;
                try
                {
                    // Parsing uses the current culture; "12.5" becomes 13. Empty or non-numeric
                    // text throws FormatException. A value beyond int range throws
                    // OverflowException. A null LogHours converts to 0.
                    hours = Convert.ToInt32(Math.Round(Convert.ToDouble(LogHours), MidpointRounding.AwayFromZero));
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.LogMaintenancePerformed, AppResources.EngineHoursNotValidFormat, AppResources.OK, null, false));
                    return;
                }

                // The limit is the unrounded engine hours. For example, with 152.4 engine hours a
                // typed 152.6 rounds to 153 and is refused, and the field is reset to "152".
                if (hours > EngineHours)
                {
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.LogMaintenancePerformed, AppResources.CannotExceedCurrentEngineHours, AppResources.OK, null, false));
                    LogHours = Math.Round(EngineHours, MidpointRounding.AwayFromZero).ToString();
                    return;
                }

                // An item counts if either box is ticked. A missing profile shows the same
                // NoneSelected alert as an empty selection.
                var loggedItems = MaintenanceItems.Where(i => i.Inspected || i.Replaced).ToList();
                var profile = DependencyService.Get<IProfileService>().Current;
                if (!loggedItems.Any() || profile == null)
                {
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.LogMaintenancePerformed, AppResources.NoneSelected, AppResources.OK, null, false));
                    return;
                }

                var factory = DependencyService.Get<IDataObjectFactory>();
                var userId = DependencyService.Get<ICloudService>().UserId;
                // One UTC tick value is shared by the entry and all of its item records.
                var ticks = DateTime.Now.ToUniversalTime().Ticks;

                var entry = factory.CreateMaintenanceLogEntry(LogDate, LogNotes, hours, EngineId, profile.Id, userId, ticks);
                // The entry is saved first; each item record is then built from the saved entry.
                entry.Save();
                entry.SetCloudBoatProfileId(profile.CloudId);
                foreach (var item in loggedItems)
                {
                    factory.CreateItemLogEntry(entry, item.Replaced, item.Inspected, item.MaintenanceType, userId, ticks).Save();
                }

                MetricsManager.TrackEvent(eEventCategory.Maintenance, "User Action", new Dictionary<string, string> { { "Action", "Maintenance Logged" } });
                // Listeners on "new maintenance" receive the saved entry.
                MessagingCenter.Send(this, "new maintenance", entry);

                IsLogVisible = false;
                // Closing the form and refreshing happen before the awaited sync, so the screen
                // updates without waiting for the network.
                Refresh();

                if (DependencyService.Get<ICloudService>().IsUserAuthenticated)
                {
                    var syncService = DependencyService.Get<ISyncService>();
                    // Without sign-in the work stays local only. The success toast follows in both
                    // cases, after any sync finishes.
                    await syncService.SyncBoatProfiles(false, true, new bool[] { true, false }, syncService.SyncEngines, syncService.SyncMaintenance);
                }

                await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success, AppResources.Saved, AppResources.LogMaintenancePerformed, TimeSpan.FromSeconds(2), null, false);
            }
            finally
            {
                this.ReleaseTapLock();
            }
        }
    }
}
