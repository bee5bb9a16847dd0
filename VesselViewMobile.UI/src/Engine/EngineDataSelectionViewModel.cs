/*
 * Lets the user choose, order and name the sensors shown on one engine data page, and keeps every
 * page's choices in the current profile as a JSON list of SensorPage records. The constructor
 * loads that list, picks or creates the page for the given id, and fills Options with that page's
 * active sensors checked first, then the remaining sensors unchecked. Each tap flips one item,
 * moves it to the edge of the checked block and saves at once. SaveActiveSensors rebuilds the
 * page's sensor list from the checked items in display order, so the on-screen order is what gets
 * stored. Page additions, removals and updates are announced through MessagingCenter messages
 * carrying the page id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Enums;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Engine
{
    public class EngineDataSelectionViewModel : BaseViewModel
    {
        private ObservableCollectionEx<EngineSensorItem> _options;
        private string _title;
        private string _done;
        private int _pageId;
        private IProfileService _profileService;
        private List<SensorPage> _sensorPages;
        private SensorPage _currentSensorPage;
        /// <summary>
        /// Snapshot of the page's sensors at load time, which SensorListChanged compares against in
        /// order; _initialTitle plays the same role for the title.
        /// </summary>
        private List<OptionalSensors> _initialSensors;
        private string _initialTitle;
        private bool _deleteVisible;
        private string _remainingSelectionsText;
        private Color _remainingSelectionsColor;


        public ICommand CheckTapCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public bool PageDeleted { get; set; }

        public string UserTitle
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(UserTitle));
            }
        }

        public string Done
        {
            get => _done;
            set
            {
                _done = value;
                OnPropertyChanged(nameof(Done));
            }
        }

        public bool DeleteVisible
        {
            get => _deleteVisible;
            set
            {
                _deleteVisible = value;
                OnPropertyChanged(nameof(DeleteVisible));
            }
        }

        public string RemainingSelectionsText
        {
            get => _remainingSelectionsText;
            set
            {
                _remainingSelectionsText = value;
                OnPropertyChanged(nameof(RemainingSelectionsText));
            }
        }
        public Color RemainingSelectionsColor
        {
            get => _remainingSelectionsColor;
            set
            {
                _remainingSelectionsColor = value;
                OnPropertyChanged(nameof(RemainingSelectionsColor));
            }
        }

        public ObservableCollectionEx<EngineSensorItem> Options
        {
            get => _options;
            set
            {
                _options = value;
                OnPropertyChanged(nameof(Options));
            }
        }


        /// <summary>
        /// A pageId of -1 asks for a new page to be created and saved at once; any other value
        /// selects an existing page by its PageId.
        /// </summary>
        public EngineDataSelectionViewModel(int pageId)
        {
            Done = AppResources.Done;

            CheckTapCommand = new Command(CheckTapExecuted);
            DeleteCommand = new Command(async () => { await DeleteExecuted(); }); ;

            _pageId = pageId;
            _profileService = DependencyService.Get<IProfileService>();


            // Placeholder until LoadOptionalSensors calls SetRemainingSensorCount with the real
            // count.
            RemainingSelectionsText = "0/7";
            RemainingSelectionsColor = Color.FromHex("#666666");

            LoadOptionalSensors();


        }

        private async Task DeleteExecuted()
        {
            // The tap lock keeps a double tap from opening two confirmation popups.
            if (!this.AcquireTapLock())
            {
                return;
            }

            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                AppResources.Delete, AppResources.DeleteThisPage, AppResources.Yes, async () =>
                {
                    // On Yes the page leaves the in-memory list first, so SaveActiveSensors writes
                    // the shortened list to the profile before the removal message is sent and
                    // this page is popped. No runs no callback and leaves everything unchanged.
                    _sensorPages.Remove(_currentSensorPage);
                    PageDeleted = true;
                    SaveActiveSensors(false);
                    MessagingCenter.Send(this, "ENGINE_SENSOR_PAGE_REMOVED", _pageId);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    MetricsManager.TrackEvent(eEventCategory.User_Action, "User Action", new Dictionary<string, string>
                    {
                        { "Action", "Engine Sensor Page Deleted" }
                    });
                }, AppResources.No, null));

            this.ReleaseTapLock();
        }

        /// <summary>
        /// Builds the page list, resolves the current page and fills Options; it runs once, from
        /// the constructor.
        /// </summary>
        private void LoadOptionalSensors()
        {
            Options = new ObservableCollectionEx<EngineSensorItem>();
            _sensorPages = new List<SensorPage>();
            _initialSensors = new List<OptionalSensors>();

            bool isNew = _pageId == -1;

            // With no profile or an empty setting, _sensorPages stays the empty list created
            // above; a parse failure is only logged and also leaves it empty.
            if (!string.IsNullOrEmpty(_profileService?.Current?.ActiveSensors))
                try
                {
                    _sensorPages =
                        JsonConvert.DeserializeObject(_profileService.Current.ActiveSensors, typeof(List<SensorPage>)) as
                            List<SensorPage>;
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error("EngineInfoPrimaryViewModel constructor failure to parse active sensor [" +
                                             _profileService.Current.ActiveSensors + "] error: " + ex.Message);
                }


            if (isNew)
            {
                // The new id is one more than the highest existing id: pages 1, 2 and 5 give 6,
                // and an empty list gives 0 + 1 = 1.
                int newId = _sensorPages.Select(x => x.PageId).DefaultIfEmpty(0).Max() + 1;
                _pageId = newId;
                SensorPage newPage = new SensorPage() { PageId = _pageId, Title = AppResources.MyData };
                // A new page starts with these three sensors checked, in this order.
                newPage.ActiveSensors.Add(OptionalSensors.Rpm);
                newPage.ActiveSensors.Add(OptionalSensors.CoolantTemperature);
                newPage.ActiveSensors.Add(OptionalSensors.Battery);
                _sensorPages.Add(newPage);

                _currentSensorPage = newPage;
            }

            // Deleting is offered only when another page would remain.
            DeleteVisible = _sensorPages.Count > 1;

            // An id that matches no page leaves _currentSensorPage null; that is logged below,
            // every sensor is listed unchecked, and tapping and saving then do nothing.
            if (_currentSensorPage == null)
                _currentSensorPage = _sensorPages.FirstOrDefault(x => x.PageId == _pageId);

            // Candidates for the unchecked section. Each active sensor is removed from here as it
            // is added checked, so no sensor appears twice; active sensors outside this list still
            // show, checked.
            List<OptionalSensors> inactives = new List<OptionalSensors>()
            {
                OptionalSensors.Rpm,
                OptionalSensors.Speed,
                OptionalSensors.Battery,
                OptionalSensors.CoolantTemperature,
                OptionalSensors.Fuel,
                OptionalSensors.CurrentFuelFlow,
                OptionalSensors.OilPressure,
                OptionalSensors.OilTemperature,
                OptionalSensors.CoolantPressure,
                OptionalSensors.SeaTemperature,
                OptionalSensors.EngineHours,
                OptionalSensors.TotalFuelFlow,
            };


            if (_currentSensorPage == null)
            {
                SystemLog.Instance.Error(
                    $"EngineDataSelectionViewModel.LoadOptionalSensors ERROR: Cannot find specified sensor page with ID [{_pageId}].");
            }
            else
            {
                foreach (OptionalSensors active in _currentSensorPage.ActiveSensors)
                {
                    Options.Add(new EngineSensorItem(active, true));
                    inactives.Remove(active);
                    _initialSensors.Add(active);
                }

                UserTitle = _currentSensorPage.Title;
                _initialTitle = _currentSensorPage.Title;
            }


            foreach (OptionalSensors inactive in inactives)
                Options.Add(new EngineSensorItem(inactive, false));

            // A new page is saved right away so it exists in the profile even if the user leaves
            // without changes, and listeners learn its assigned id.
            if (isNew)
            {
                SaveActiveSensors(false); // to add new selection to list
                MessagingCenter.Send(this, "ENGINE_SENSOR_PAGE_ADDED", _pageId);
            }

            SetRemainingSensorCount();
        }

        /// <summary>
        /// Shows the count as, for example, "3/7". At exactly 7 active sensors every unchecked item
        /// is disabled so no more can be added, while checked ones stay tappable to remove. With no
        /// current page the count is null and the text reads "/7".
        /// </summary>
        private void SetRemainingSensorCount()
        {
            int max = 7;
            int? activeCount = _currentSensorPage?.ActiveSensors.Count;

            RemainingSelectionsText = $"{activeCount}/{max}";

            if (activeCount == max)
            {
                foreach (var o in Options)
                {
                    if (o.Checked)
                    {
                        o.Enabled = true;
                    }
                    else
                        o.Enabled = false;
                }
            }
            else
            {
                foreach (EngineSensorItem o in Options)
                    o.Enabled = true;
            }
        }

        private void CheckTapExecuted(object o)
        {
            EngineSensorItem item = o as EngineSensorItem;

            // Unchecked items are disabled only at the limit, so this check keeps a page at seven
            // sensors at most.
            if (item == null || !item.Enabled || _currentSensorPage == null)
                return;


            // Found before the toggle: the first unchecked item marks where the checked block
            // ends, since Options keeps checked items first.
            EngineSensorItem next = Options.FirstOrDefault(x => x.Checked == false);


            item.Checked = !item.Checked;

            if (item.Checked)
                _currentSensorPage.ActiveSensors.Add(item.Sensor);
            else
                _currentSensorPage.ActiveSensors.Remove(item.Sensor);

            if (next != null)
            {
                int idx = Options.IndexOf(next);
                Options.Remove(item);
                // With [A✓, B✓, C✓, D, E] next is D at 3. Checking E removes it and inserts at 3,
                // giving [A, B, C, E, D]. Unchecking B removes it, leaving D at 2, and inserts at
                // 3 - 1 = 2, giving [A, C, B, D, E], so B becomes the first unchecked item.
                Options.Insert(item.Checked ? idx : idx - 1, item);
            }
            else
            {
                // No unchecked item means everything was checked, so this tap unchecked item and
                // it moves to the end.
                Options.Remove(item);
                Options.Insert(Options.Count, item);
            }

            SaveActiveSensors(false);
        }


        /// <summary>
        /// Writes the current page from the checked items in Options order plus the trimmed title,
        /// refreshes the count, and stores every page in the profile. Callers passing true also get
        /// ENGINE_SENSOR_PAGE_UPDATED, but only when the title or ordered list differs from what
        /// was loaded.
        /// </summary>
        public void SaveActiveSensors(bool sendUpdateMessage)
        {
            if (_currentSensorPage == null)
                return;

            List<OptionalSensors> activeList = new List<OptionalSensors>();

            foreach (EngineSensorItem o in Options.Where(x => x.Checked))
                activeList.Add(o.Sensor);

            _currentSensorPage.ActiveSensors = activeList;
            // The title is stored trimmed, while SomethingChanged compares the untrimmed
            // UserTitle.
            _currentSensorPage.Title = UserTitle.Trim();

            SetRemainingSensorCount();

            // The whole page list is serialized, so other pages are rewritten unchanged alongside
            // this one.
            _profileService.Current.SetActiveSensors(JsonConvert.SerializeObject(_sensorPages));

            if (sendUpdateMessage && SomethingChanged())
            {
                MessagingCenter.Send(this, "ENGINE_SENSOR_PAGE_UPDATED", _pageId);
            }
        }

        private bool SomethingChanged()
        {
            // _initialTitle is set whenever _currentSensorPage was found, and SaveActiveSensors
            // returns before reaching this when it was not.
            return (!_initialTitle.Equals(UserTitle) || SensorListChanged());
        }

        /// <summary>
        /// Order matters: the same sensors in a new order count as a change.
        /// </summary>
        private bool SensorListChanged()
        {
            if (_initialSensors.Count != _currentSensorPage.ActiveSensors.Count)
                return true;

            for (int i = 0; i < _initialSensors.Count; i++)
            {
                if (_initialSensors[i] != _currentSensorPage.ActiveSensors[i])
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// One stored page: its id, title and ordered active sensors, in the shape serialized to the
    /// profile's ActiveSensors JSON.
    /// </summary>
    public class SensorPage
    {
        public int PageId { get; set; }
        public string Title { get; set; }
        public List<OptionalSensors> ActiveSensors { get; set; }

        public SensorPage()
        {
            ActiveSensors = new List<OptionalSensors>();
        }
    }
}
