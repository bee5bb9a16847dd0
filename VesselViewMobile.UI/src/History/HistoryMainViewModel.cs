using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using GenericDataAccess.Moments;
using GenericDataAccess.Profile.Maintenance;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Features.Checklists;
using VesselViewMobile.UI.Features.Fuel;
using VesselViewMobile.UI.Features.History.EventDetails;
using VesselViewMobile.UI.Features.Maintenance;
using VesselViewMobile.UI.Features.Menu;
using VesselViewMobile.UI.Features.Moment;
using VesselViewMobile.UI.Features.Speed;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History
{
    /// <summary>
    /// The history page of the main carousel: moments, maintenance logs and day checklists with a
    /// checked item, grouped by month and day, newest first. MONTHS_PER_LOAD months are loaded at
    /// first and each GetMoreCommand reaches back to the next older event. Every change message
    /// reloads the loaded months.
    /// </summary>
    public class HistoryMainViewModel : BaseViewModel, ICarouselViewModel
    {
        public const string FILTER_ALL = "All";
        public const string FILTER_MOMENTS = "Moments";
        public const string FILTER_MAINTENANCE = "Maintenance";
        public const string FILTER_CHECKLIST = "Checklist";

        private const int MONTHS_PER_LOAD = 3;

        private ContentView _view;
        private bool _hasMoreEvents;
        private bool _landscape;
        private string _filter = FILTER_ALL;

        /// <summary>
        /// First day of the oldest loaded month.
        /// </summary>
        private DateTime _loadedFrom;

        /// <summary>
        /// Time of the newest shown kind of event older than _loadedFrom; null when there is none.
        /// </summary>
        private DateTime? _newestOlderEvent;

        public HistoryMainViewModel()
        {
            Items = new SortableObservableCollection<HistoryMonth>();
            AllLoadedEvents = new SortableObservableCollection<ICalendarEvent>();
            GetMoreCommand = new Command(GetMoreExecuted);
            FilterCommand = new Command<string>(FilterExecuted);
            IsScrollLocked = true;

            var thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            _loadedFrom = thisMonth.AddMonths(1 - MONTHS_PER_LOAD);
            Landscape = MainNavigationPage.OrientationState == "LandscapeState";

            // Items must exist before the view binds them.
            _view = new HistoryMainView { BindingContext = this };

            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                Landscape = arg == "LandscapeState";
            });

            // New and edited moments are sent under two names, each by several senders.
            ReloadOn<MomentCaptureViewModel, IMoment>("new moment");
            ReloadOn<SpeedInfoViewModel, IMoment>("new moment");
            ReloadOn<FuelAdjustmentModalViewModel, IMoment>("new moment");
            ReloadOn<FuelDetailViewModel, IMoment>("new moment");
            ReloadOn<MomentCaptureViewModel, IMoment>("moment edited");
            ReloadOn<EditableSpeedMomentView, IMoment>("moment edited");
            ReloadOn<MomentDetailPage>("moment deleted");
            ReloadOn<MaintenanceViewModel, IMaintenanceLogEntry>("new maintenance");
            ReloadOn<MaintenanceEditViewModel, IMaintenanceLogEntry>("new maintenance");
            ReloadOn<MaintenanceDetailPage>("maintenance deleted");
            ReloadOn<CheckListDetailViewModel, IDayChecklist>("new list");
            ReloadOn<CheckListDetailViewModel, (IMasterChecklist, DateTime)>("checklist unchecked");
            ReloadOn<CheckListMainViewModel>("list removed");
            ReloadOn<MainMenuViewModel>("data reset");
            ReloadOn<ISyncService>(SyncConstants.MOMENTS_SYNC_COMPLETE);
            ReloadOn<ISyncService>(SyncConstants.MAINTENANCE_SYNC_COMPLETE);
            ReloadOn<ISyncService>(SyncConstants.CHECKLISTS_SYNC_COMPLETE);
            ReloadOn<ICloudService, bool>("CloudAuthUpdate");
        }

        public ContentView View
        {
            get { return _view; }
        }

        public bool IsScrollLocked { get; set; }

        public void CleanUp()
        {
            // called when the view is dismissed for mvvm
        }

        /// <summary>
        /// The loaded months, newest first. The same collection is kept and its content replaced.
        /// </summary>
        public SortableObservableCollection<HistoryMonth> Items { get; }

        /// <summary>
        /// Every loaded event in one list, newest first.
        /// </summary>
        public SortableObservableCollection<ICalendarEvent> AllLoadedEvents { get; }

        public ICommand GetMoreCommand { get; }

        /// <summary>
        /// Takes FILTER_ALL, FILTER_MOMENTS, FILTER_MAINTENANCE or FILTER_CHECKLIST.
        /// </summary>
        public ICommand FilterCommand { get; }

        public bool HasMoreEvents
        {
            get { return _hasMoreEvents; }
            set
            {
                if (_hasMoreEvents != value)
                {
                    _hasMoreEvents = value;
                    OnPropertyChanged(nameof(HasMoreEvents));
                }
            }
        }

        public bool Landscape
        {
            get { return _landscape; }
            set
            {
                if (_landscape != value)
                {
                    _landscape = value;
                    OnPropertyChanged(nameof(Landscape));
                }
            }
        }

        internal override Task Initialize(params object[] args)
        {
            LoadEvents();
            return Task.FromResult(0);
        }

        private void ReloadOn<TSender>(string message) where TSender : class
        {
            MessagingCenter.Subscribe<TSender>(this, message, sender => Reload());
        }

        private void ReloadOn<TSender, TArgs>(string message) where TSender : class
        {
            MessagingCenter.Subscribe<TSender, TArgs>(this, message, (sender, args) => Reload());
        }

        /// <summary>
        /// Sync messages arrive off the main thread; the bound collections are only changed on it.
        /// </summary>
        private void Reload()
        {
            Device.BeginInvokeOnMainThread(LoadEvents);
        }

        private void GetMoreExecuted()
        {
            if (!_newestOlderEvent.HasValue)
            {
                return;
            }

            // At least MONTHS_PER_LOAD more months, and always the month of the next older event.
            var eventMonth = new DateTime(_newestOlderEvent.Value.Year, _newestOlderEvent.Value.Month, 1);
            var nextFrom = _loadedFrom.AddMonths(-MONTHS_PER_LOAD);
            _loadedFrom = eventMonth < nextFrom ? eventMonth : nextFrom;

            LoadEvents();
        }

        private void FilterExecuted(string filter)
        {
            _filter = string.IsNullOrEmpty(filter) ? FILTER_ALL : filter;
            LoadEvents();
        }

        private bool ShowsMoments => _filter != FILTER_MAINTENANCE && _filter != FILTER_CHECKLIST;
        private bool ShowsMaintenance => _filter == FILTER_ALL || _filter == FILTER_MAINTENANCE;
        private bool ShowsChecklists => _filter == FILTER_ALL || _filter == FILTER_CHECKLIST;

        private void LoadEvents()
        {
            var from = new DateTimeOffset(_loadedFrom);

            var events = new List<ICalendarEvent>();
            events.AddRange(GetMoments(from, DateTimeOffset.MaxValue).Select(m => new SummaryMoment(m)));
            events.AddRange(GetMaintenanceLogs(from, DateTimeOffset.MaxValue).Select(l => new SummaryMaintenanceLog(l)));
            events.AddRange(GetChecklists(from, DateTimeOffset.MaxValue).Select(c => new SummaryChecklist(c)));
            // Grouping goes by local time, so an event the store places just inside the span can
            // fall before the first loaded month; it shows with that month once loaded.
            events = events.Where(e => e.EventTimeStamp >= _loadedFrom).ToList();

            var months = new List<HistoryMonth>();
            foreach (var monthEvents in events.GroupBy(e => new DateTime(e.EventTimeStamp.Year, e.EventTimeStamp.Month, 1)))
            {
                var month = new HistoryMonth { Year = monthEvents.Key.Year, Month = monthEvents.Key.Month };
                foreach (var dayEvents in monthEvents.GroupBy(e => e.EventTimeStamp.Date))
                {
                    var date = new HistoryDate { Date = dayEvents.Key };
                    date.Events.AddRange(dayEvents);
                    date.Events.Sort();
                    month.Dates.Add(date);
                }
                month.Dates.Sort();
                months.Add(month);
            }
            months = months.OrderByDescending(m => m).ToList();

            // The newest month opens; the timeline keeps the state of months it already shows.
            if (months.Any())
            {
                months[0].Expanded = true;
            }

            var before = from.AddTicks(-1);
            var olderStamps = GetMoments(DateTimeOffset.MinValue, before).Select(m => m.TimeStampLocal.DateTime)
                .Concat(GetMaintenanceLogs(DateTimeOffset.MinValue, before).Select(l => l.DateOfService.LocalDateTime))
                .Concat(GetChecklists(DateTimeOffset.MinValue, before).Select(c => c.Date.DateTime))
                .ToList();
            _newestOlderEvent = olderStamps.Any() ? olderStamps.Max() : null;
            HasMoreEvents = _newestOlderEvent.HasValue;

            AllLoadedEvents.Replace(events.OrderByDescending(e => e));
            Items.Replace(months);
        }

        private List<IMoment> GetMoments(DateTimeOffset start, DateTimeOffset end)
        {
            if (!ShowsMoments)
            {
                return new List<IMoment>();
            }
            return DependencyService.Get<IRepositoryHelper>().GetSpanOfMoments(start, end, DependencyService.Get<ICloudService>().UserId);
        }

        private List<IMaintenanceLogEntry> GetMaintenanceLogs(DateTimeOffset start, DateTimeOffset end)
        {
            if (!ShowsMaintenance)
            {
                return new List<IMaintenanceLogEntry>();
            }
            return DependencyService.Get<IRepositoryHelper>().GetSpanOfMaintenanceLogEntries(start, end, DependencyService.Get<ICloudService>().UserId);
        }

        /// <summary>
        /// A day checklist counts only while one of its items is checked and its list still exists.
        /// </summary>
        private List<IDayChecklist> GetChecklists(DateTimeOffset start, DateTimeOffset end)
        {
            if (!ShowsChecklists)
            {
                return new List<IDayChecklist>();
            }
            return DependencyService.Get<IRepositoryHelper>().GetSpanOfChecklists(start, end, DependencyService.Get<ICloudService>().UserId)
                .Where(c => c.Parent != null && !c.Parent.IsDeleted && c.GetItems().Any(i => i.Checked))
                .ToList();
        }
    }
}
