/*
 * Backs the checklist list screen: it loads the current user's master checklists into CheckLists,
 * opens a detail page for a selected list, adds lists through a modal entry popup, and marks lists
 * deleted together with their items and day lists. The constructor seeds initial checklist data,
 * loads the lists, builds the view, then subscribes to data reset, new AIS list, sync completion
 * and cloud auth messages, each of which can reload the collection. Selection goes through the
 * SelectedItem setter, which raises OnChecklistSelected and then clears itself.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using RealmDAL;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.AIS;
using VesselViewMobile.UI.Features.Menu;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

using Xamarin.Forms.Internals;
using VesselViewMobile.Globalization.Resx;
using Rg.Plugins.Popup.Services;
using System;

namespace VesselViewMobile.UI.Features.Checklists
{
    public class CheckListMainViewModel : BaseViewModel, ICarouselViewModel
    {
        #region Delegates

        // declare delegate type
        public delegate void CheckListSelectedEvent(object source, EventArgs e);

        #endregion

        #region Private Properties

        private IMasterChecklist _selectedItem;
        private ObservableCollection<IMasterChecklist> _checkLists;
        private ContentView             _current;
        private string                  _newList;
        private DateTime                _date;
        private bool                    _isToday;
        /// <summary>
        /// Last cloud auth value seen; it starts null, so the first CloudAuthUpdate message always
        /// differs and triggers a reseed.
        /// </summary>
        private bool?                   _previousAuth = null;
        private ICommand                _addListCommand;
        #endregion

        #region Public Properties

        public ContentView View
        {
            get { return _current; }
            set { _current = value; } // leave this the same for mvvm
        }

        public bool IsScrollLocked { get; set; } // leave this the same for mvvm

        public void CleanUp()
        {
            // called when the view is dismissed for mvvm
        }

        public ObservableCollection<IMasterChecklist> CheckLists
        {
            get { return _checkLists; }
            set
            {
                _checkLists = value;
                OnPropertyChanged(nameof(CheckLists));
            }
        }

        public string NewList
        {
            get => _newList;
            set
            {
                _newList = value;
                OnPropertyChanged(nameof(NewList));
            }
        }

        public ICommand AddListCommand
        {
            get { return _addListCommand; }
            set
            {
                _addListCommand = value;
                OnPropertyChanged(nameof(AddListCommand));
            }
        }

        #endregion

        #region Constructor

        public CheckListMainViewModel(DateTime? date = null)
        {
            ///
            /// Must do this here with a new instance
            /// as the task in the checklist view 
            /// will not be guaranteed to run before
            /// this constructor.
            /// 
            /// 
            var initialData =
                DependencyService.Get<IInitialData>();
            initialData.CreateInitialCheckListData(
                DependencyService.Get<ICloudService>().UserId);

            GetChecklists();

            _current = new CheckListMainPageView(this);

            // The SelectedItem setter invokes this event without a null check, so this
            // subscription must stay in place before any selection happens.
            OnChecklistSelected += OnSelectedItem;
            AddListCommand = new Command(OnAddList);

            IsScrollLocked = true;

            // With a date passed, detail pages are pinned to that date; with none, _isToday is
            // true and each selection uses the current day. For example new
            // CheckListMainViewModel() gives _isToday true, while passing a date gives false.
            _date = date ?? DateTime.Today;
            _isToday = !date.HasValue;

            MessagingCenter.Unsubscribe<MainMenuViewModel>(this, "data reset");

            // A data reset reseeds the initial checklists for the current user and reloads the
            // list.
            MessagingCenter.Subscribe<MainMenuViewModel>(this, "data reset", (sender) => {
                initialData.CreateInitialCheckListData(
                    DependencyService.Get<ICloudService>().UserId);

                GetChecklists();
            });

            MessagingCenter.Unsubscribe<AISViewModel>(this, "NEW_LIST_ADDED");
            MessagingCenter.Subscribe<AISViewModel>(this, "NEW_LIST_ADDED", (sender) => {
                GetChecklists();
            });

            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.CHECKLISTS_SYNC_COMPLETE);
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.CHECKLISTS_SYNC_COMPLETE, (sender) => {
                // The reload happens only on the main thread; a completion message raised
                // elsewhere leaves the collection unchanged until the next reload.
                if(RealmThreadHelper.IsOnMainThread)
                    GetChecklists();
            });

            ///
            /// If the cloud auth fly is updated any time after this view model is
            /// shown, update the checklist tied to the user to account for a new
            /// user signing in with this app.
            /// 
            MessagingCenter.Unsubscribe<ICloudService, bool>(this, "CloudAuthUpdate");
            MessagingCenter.Subscribe<ICloudService, bool>(this, "CloudAuthUpdate", (sender, args) => {
                ///
                /// In this scenario we want to re-save the data with the
                /// new user ID.
                /// 
                /// 
                if (args != _previousAuth)
                {
                    _previousAuth = args;

                    initialData.CreateInitialCheckListData(
                        DependencyService.Get<ICloudService>().UserId);

                    GetChecklists();
                }
            });
        }

        private void GetChecklists()
        {
            // The whole collection is replaced rather than edited, so bindings pick up the new
            // list through the CheckLists change notification.
            CheckLists = new ObservableCollection<IMasterChecklist>(
                DependencyService.Get<IRepositoryHelper>().
                    GetAllFromRepository<IMasterChecklist>(
                        DependencyService.Get<ICloudService>().UserId, false));
        }
        #endregion

        #region Item Selected

        public IMasterChecklist SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;

                // Clearing the selection lands here, which ends the re-entry started by
                // SelectedItem = null below.
                if (_selectedItem == null) return;

                // generates the event which the item
                // selected is implementing 
                OnChecklistSelected(this, null);
                // Resetting to null lets the same list be chosen again; the nested setter call
                // returns at the null check above.
                SelectedItem = null;
            }
        }

        // define the event
        public event CheckListSelectedEvent OnChecklistSelected;

        // define what happens when event
        // is raised ie. gets an event
        private async void OnSelectedItem(object source, EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                if (_isToday)
                {
                    _date = DateTime.Today; //Get new date in case device just went midnight
                }

                // This runs synchronously inside the SelectedItem setter, before it resets
                // _selectedItem to null, so the page gets the chosen list; moving this line after
                // an await would pass null.
                var ccPage = new CheckListDetailPage(new CheckListDetailViewModel(_selectedItem, _date));
                await Application.Current.MainPage.Navigation.PushAsync(ccPage);
                this.ReleaseTapLock();
            }
        }

        private async void OnAddList()
        {
            // The popup callback receives the entered name, creates a master checklist for the
            // current user with the current UTC time in ticks, saves it, reloads the collection
            // and logs the action.
            await PopupNavigation.Instance
                .PushAsync(new ModalEntryPage(
                        AppResources.AddNewChecklist,
                        AppResources.NewChecklistName,
                        (s) =>
                        {
                            var listItemAdded = DependencyService.Get<IDataObjectFactory>().CreateMasterChecklist(
                                DependencyService.Get<ICloudService>().UserId, DateTime.Now.ToUniversalTime().Ticks, s);
                            listItemAdded.Save();

                            GetChecklists();

                            MetricsManager.TrackEvent(
                                eEventCategory.UserAction,
                                "User Action",
                                new Dictionary<string, string> { { "Action", "Checklist Added" } });
                        }, "", AppResources.PleaseEnterNameForNewChecklist),
                        true
                    );
        }

        public void RemoveList(IMasterChecklist checkList)
        {
            // The list is not removed: it, its items, every matching day list and their items are
            // each flagged as deleted and not synced.
            checkList.SetIsDeleted(true);
            checkList.SetIsSynced(false);
           foreach(var item in checkList.MasterListItems)
            {
                item.SetIsDeleted(true);
                item.SetIsSynced(false);
            }

            // Every day checklist in the repository is scanned and matched by parent Id; day lists
            // with no parent are skipped by the null-conditional.
            foreach(var dayList in DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IDayChecklist>())
            {
                if(dayList.Parent?.Id == checkList.Id)
                {
                    dayList.SetIsDeleted(true);
                    dayList.SetIsSynced(false);

                    foreach(var dayItem in dayList.GetItems())
                    {
                        dayItem.SetIsDeleted(true);
                        dayItem.SetIsSynced(false);
                    }
                }
            }

            GetChecklists();

            MetricsManager.TrackEvent(
                eEventCategory.UserAction,
                "User Action",
                new Dictionary<string, string> { { "Action", "Checklist Deleted" } });

            // Sent after the collection has been reloaded, so subscribers see the removal already
            // applied.
            MessagingCenter.Send(this, "list removed");
        }
        #endregion
    }
}
