using System.Threading.Tasks;

using Xamarin.Forms;

using GenericDataAccess;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.UI.ViewModels;



using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using VesselViewMobile.Core.Engine.Enums;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Carousel;

namespace VesselViewMobile.UI.Features.Engine
{
    /// <summary>
    /// This is the view model that is bound to the <see cref="EngineInfoCarouselPage"/>
    /// view
    /// </summary>
    public class EngineInfoCarouselViewModel : BaseViewModel
    {
        #region Data members

        private EngineInfoCarouselPage _page = null;
        private EngineInfoAddPageViewModel _addPageVm;
        private EngineDetailViewModel _detailPageVm;
        private ObservableCollection<ICarouselViewModel> _pages;
        private string _title;
        private bool _editVisible;
        private ICarouselViewModel _currentPage;
        private System.Windows.Input.ICommand _addSensorDataCommand;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the pages of the collection
        /// </summary>
        public ObservableCollection<ICarouselViewModel> Pages
        {
            get { return _pages; }
            set
            {
                // Assigning a new collection also moves CurrentPage to its first item; an empty
                // collection leaves CurrentPage as it was, since null is ignored.
                SetObservableProperty(ref _pages, value);
                CurrentPage = _pages.FirstOrDefault();
                OnPropertyChanged("Pages");
            }
        }

        /// <summary>
        /// Gets or sets the title for the engine
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Is the edit button visible
        /// </summary>
        public bool EditVisible
        {
            get { return _editVisible; }
            set
            {
                _editVisible = value;
                OnPropertyChanged("EditVisible");
            }
        }

        /// <summary>
        /// Gets or sets the current carousel page
        /// </summary>
        public ICarouselViewModel CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // Null is ignored, so CurrentPage keeps its last value, which also covers a null
                // selection coming from the carousel binding.
                if (value != null)
                {
                    SetObservableProperty(ref _currentPage, value);

                    //Update page title
                    if (_currentPage is EngineInfoPrimaryViewModel)
                    {
                        // Each branch also sets the edit button visibility; a page of any other
                        // type changes CurrentPage but leaves Title and EditVisible as they were.
                        Title = ((EngineInfoPrimaryViewModel)_currentPage).Title;
                        EditVisible = true;
                    }
                    else if (_currentPage is EngineInfoAddPageViewModel)
                    {
                        Title = AppResources.AddNewPage;
                        EditVisible = false;
                    }
                    else if(_currentPage is EngineDetailViewModel)
                    {
                        Title = AppResources.Detail;
                        EditVisible = false;
                        MetricsManager.TrackEvent(eEventCategory.Page, "Engine Detail Page");
                    }
                }
            }
        }

        /// <summary>
        /// Command that adds new sensor data
        /// </summary>
        public System.Windows.Input.ICommand AddSensorDataCommand
        {
            get { return _addSensorDataCommand; }
            set
            {
                _addSensorDataCommand = value;
                OnPropertyChanged("AddSensorDataCommand");
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructs the new instance of the <see cref="EngineInfoCarouselViewModel"/>
        /// class
        /// </summary>
        /// <param name="page">The page this view model is for</param>
        public EngineInfoCarouselViewModel(EngineInfoCarouselPage page)
        {
            _page = page;

            SubscribeToMessages();

            AddSensorDataCommand = new Command(async () => await AddSensorDataExecuted());

            // Messages are subscribed before the pages are built, and the command is set before
            // CurrentPage is assigned.
            BuildNavPages();
        }

        /// <summary>
        /// Builds the navigation pages containing the engine totals and the
        /// user saved sensor pages
        /// </summary>
        private void BuildNavPages()
        {
            Pages = new ObservableCollection<ICarouselViewModel>();

            // Note: To avoid confusion the structure of the active pages has been changed to a
            // save list. However, to transition users to this new data structure the old functions that
            // manage the single ids csv list will remain in to convert the old list into a array
            List<SensorPage> sensorPages = new List<SensorPage>();

            // Check for any saved sensor pages
            if (!string.IsNullOrEmpty(DependencyService.Get<IProfileService>()?.Current?.ActiveSensors))
            {
                // Note: To avoid confusion the structure of the active pages has changed to a
                // save list. However to transition users to this new structure the old function that
                // manages the single ids csv list will remain in to convert the old list into a array
                try
                {
                    // A JSON value that is not a list of pages, or invalid JSON, is logged and the
                    // empty list is kept, which then triggers the default page below. A JSON null
                    // literal would yield null here.
                    sensorPages = JsonConvert.DeserializeObject(
                        DependencyService.Get<IProfileService>().Current.ActiveSensors,
                        typeof(List<SensorPage>)) as List<SensorPage>;
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error("EngineInfoCarouselViewModel constructor failure to parse active sensor [" + 
                        DependencyService.Get<IProfileService>().Current.ActiveSensors + 
                        "] error: " + e.Message);
                }
            }

            // Check if there are no pages and make the intial set and add back to profile
            if (sensorPages.Count < 1)
            {
                // With no saved pages a default engine page with id 1 and three sensors is created
                // and saved to the profile so later loads find it.
                var engine = new SensorPage()
                {
                    PageId = 1,
                    Title = AppResources.Engine
                };
                engine.ActiveSensors.Add(OptionalSensors.EngineHoursMinutes);
                engine.ActiveSensors.Add(OptionalSensors.EngineTripHours);
                engine.ActiveSensors.Add(OptionalSensors.FuelRateGPH);
                sensorPages.Add(engine);

                DependencyService.Get<IProfileService>().Current.SetActiveSensors(JsonConvert.SerializeObject(sensorPages));
            }

            // Add the user created pages before the last page for easy of use. The last page will only be the 
            // add new page button.
            foreach (var page in sensorPages)
            {
                // Saved order decides carousel order; sensor pages always come first.
                var sensor = new EngineInfoPrimaryViewModel(page.PageId);
                Pages.Add(sensor);
            }

            _addPageVm = new EngineInfoAddPageViewModel();
            // The add page only appears while fewer than three sensor pages exist, limiting users
            // to three.
            if (sensorPages.Count < 3)
            {
                Pages.Add(_addPageVm);
            }

            // The detail page is always last. Example: two sensor pages give Pages = [s1, s2, add,
            // detail].
            _detailPageVm = new EngineDetailViewModel();
            Pages.Add(_detailPageVm);

            // Always start with the first page
            CurrentPage = Pages.First();

        }

        /// <summary>
        /// Lifecycle method called when the page disappears
        /// </summary>
        public void CleanUp()
        {
            // Clean up all of our pages
            if (_pages != null)
            {
                // Each page releases its own resources before the collection is dropped.
                foreach (var page in _pages)
                {
                    page.CleanUp();
                }
            }

            // After cleanup Pages is null, so any later message would fail; messages are
            // unsubscribed next to prevent that.
            _pages = null;

            UnsubscribeFromMessages();

            // Destroy any unused memory
            GC.Collect();
        }

        /// <summary>
        /// Subscribes to messages from the rest of the application
        /// </summary>
        private void SubscribeToMessages()
        {
            // Listen for messages when new sensor pages are added
            MessagingCenter.Subscribe<EngineDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_ADDED", (sender, arg) =>
            {
                AddPage(arg);
            });

            MessagingCenter.Subscribe<EngineDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_REMOVED", (sender, arg) =>
            {
                RemovePage(arg);
            });

            MessagingCenter.Subscribe<EngineDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_UPDATED", (sender, arg) =>
            {
                SensorsUpdated(arg);
            });
        }

        /// <summary>
        /// Unsubscribes from all messages from the rest of the application
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<EngineDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_ADDED");
            MessagingCenter.Unsubscribe<EngineDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_REMOVED");
            MessagingCenter.Unsubscribe<EngineDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_UPDATED");
        }

        #endregion

        #region Command Executions

        /// <summary>
        /// Executes the command to add a single Sensor Piece of data
        /// </summary>
        /// <returns>The task object</returns>
        private async Task AddSensorDataExecuted()
        {
            var page = CurrentPage as EngineInfoPrimaryViewModel;
            int pageId = page?.PageId ?? -1;

            if (pageId >= 0)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new EngineDataSelectionPage(pageId), false);
            }
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Adds the sensor page to the data source
        /// </summary>
        /// <param name="pageId">The page id of the page</param>
        private void AddPage(int pageId)
        {
            MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string> { { "Action", "Engine Data Page Added" } });
            SystemLog.Instance.Info("EngineInfoCarouselViewModel: User added data page.");

            // The new page goes where the add page sits, keeping it after the sensor pages.
            // Example: [s1, s2, add, detail] has add at index 2.
            var index = Pages.IndexOf(_addPageVm);
            var engine = new EngineInfoPrimaryViewModel(pageId);
            Pages.Insert(index, engine);

            // Index 2 means the new page is the third sensor page, so the add page is removed to
            // keep the limit of three.
            if (index >= 2)
            {
                Pages.Remove(_addPageVm);
            }

            OnPropertyChanged("Pages");
            // The carousel is rebuilt before selecting the new page so the selection applies to
            // the fresh controls.
            _page.RebuildCarousel();

            // Navigate to the data sensor just created
            CurrentPage = Pages[index];
        }

        /// <summary>
        /// Removes the sensor page matching the input page id
        /// </summary>
        /// <param name="pageId"></param>
        private void RemovePage(int pageId)
        {
            MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string> { { "Action", "Engine Data Page Deleted" } });
            SystemLog.Instance.Info("EngineInfoCarouselViewModel: User removed data page.");

            // Only sensor pages carry a PageId; the add and detail pages never match.
            var vm = Pages.FirstOrDefault(x =>
                {
                    var item = x as EngineInfoPrimaryViewModel;
                    if (item == null)
                    {
                        return false;
                    }

                    return item.PageId == pageId;
                });

            if (vm != null)
            {
                vm.CleanUp();
                Pages.Remove(vm);
                // After removing a sensor page, an absent add page gives -1 and is reinserted just
                // before the detail page. Example: [s1, s2, detail] becomes [s1, s2, add, detail].
                if (Pages.IndexOf(_addPageVm) < 0)
                {
                    Pages.Insert(Pages.Count - 1, _addPageVm);
                }

                OnPropertyChanged("Pages");
                _page.RebuildCarousel();

                // Navigate to the total view
                CurrentPage = Pages[0];
            }
        }

        /// <summary>
        /// Called when the sensor page is updated
        /// </summary>
        /// <param name="pageId"></param>
        private void SensorsUpdated(int pageId)
        {
            MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string> { { "Action", "Engine Data Page Edited" } });
            SystemLog.Instance.Info("EngineInfoCarouselViewModel: User updated sensor data.");

            var vm = Pages.FirstOrDefault(x =>
                {
                    var item = x as EngineInfoPrimaryViewModel;
                    if (item == null)
                    {
                        return false;
                    }

                    return item.PageId == pageId;
                });

            if (vm != null)
            {
                // The position is kept so the rebuilt page returns to the same slot in the
                // carousel.
                var index = Pages.IndexOf(vm);

                vm.CleanUp();

                Pages.Remove(vm);

                // A new view model is created instead of refreshing the old one, so it reloads the
                // page's sensors by id.
                var engine = new EngineInfoPrimaryViewModel(pageId);
                Pages.Insert(index, engine);

                OnPropertyChanged("Pages");
                _page.RebuildCarousel();

                //Navigate to the data sensor just created
                CurrentPage = Pages[index];
            }
        }
        #endregion
    }
}
