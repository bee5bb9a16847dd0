/*
 * Keeps the item list for one checklist on one date. The master checklist supplies every item and
 * its order, and the day checklist for that date, when one exists, supplies which items are
 * checked. Tapping an item creates the day checklist and its day item on first use, while adding
 * and removing items change the master list. SendChangeMessages compares the checked state at
 * leave time with the state found on the last load, and broadcasts through MessagingCenter when
 * the list went from none checked to some checked or back.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using GenericDataAccess;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.Core.AppCenter;
using System.Linq;
using GenericDataAccess.Checklist;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Core.Cloud;

namespace VesselViewMobile.UI.Features.Checklists
{
	public class CheckListDetailViewModel : ViewModels.BaseViewModel
	{
        #region private fields & props

        private IMasterChecklist _masterChecklist;
        private IDayChecklist _currentChecklist;

        private string _newItem;
        private DateTime _date;
        /// <summary>
        /// Whether the day checklist for _date had any checked item when RefreshList last ran;
        /// SendChangeMessages uses it as the before-state.
        /// </summary>
        private bool _hadCheckedItemsOnLoad;

        private ObservableCollection<DisplayChecklistItem> _checkListItems;
        #endregion

        #region public props

        public DateTime ListDate
        {
            get => _date;
            set
            {
                _date = value;
                OnPropertyChanged(nameof(ListDate));
                // Setting the date reloads the whole list from the master and day checklists for
                // the new date.
                this.RefreshList();
            }
        }

        public DateTime Today {
            get => DateTime.Today;
        }

        public IMasterChecklist CheckList
        {
            get => _masterChecklist;
            set
            {
                _masterChecklist = value;
                OnPropertyChanged(nameof(CheckList));
            }
        }

        public string NewItem
        {
            get => _newItem;
            set
            {
                _newItem = value;
                OnPropertyChanged(nameof(NewItem));
            }
        }

        public ICommand CheckTapCommand { get; set; }
        public ICommand ClearCommand { get; set; }
        public ICommand AddItemCommand { get; set; }

        public ObservableCollection<DisplayChecklistItem> CheckListItems
        {
            get => _checkListItems;
            set {
                _checkListItems = value;
                OnPropertyChanged(nameof(CheckListItems));
            }
        }
        #endregion

        #region ctor
        public CheckListDetailViewModel(IMasterChecklist list, DateTime date)

        {
            this._date = date;
            this._masterChecklist = list;

            CheckTapCommand = new Command(CheckTapExecuted);
            ClearCommand = new Command(ClearAllExecuted);
            AddItemCommand = new Command(AddItemExecuted);

            RefreshList();

        }
        #endregion

        #region private methods
        private void RefreshList()
        {
            _hadCheckedItemsOnLoad = false;
            _currentChecklist = null;
            // Matches on calendar date only, so a stored day list dated 14:30 still matches a
            // _date of midnight on the same day.
            var dayChecklist = _masterChecklist.DayChecklists.FirstOrDefault(d => d.Date.DateTime.Date == _date.Date);
            List<DisplayChecklistItem> checklistItems = _masterChecklist.MasterListItems.Select(i => new DisplayChecklistItem() { MasterItem = i }).ToList();
            if (dayChecklist != null)
            {
                _currentChecklist = dayChecklist;
                var checkedItems = dayChecklist.GetItems().Where(i => i.Checked);
                foreach (var dayListItem in checkedItems)
                {
                    // Day items are tied to display items by master item name, not by reference. A
                    // checked day item whose name is missing from the master items is skipped.
                    // With duplicate names, only the first display item gets it.
                    var showItem = checklistItems.FirstOrDefault(i=>i.MasterItem.Name == dayListItem.MasterItem.Name);
                    if (showItem != null)
                    {
                        showItem.DayItem = dayListItem;
                        showItem.Checked = true;
                    }
                }

                this._hadCheckedItemsOnLoad = checkedItems.Any();
            }

            // Display order follows master Priority, so items with priorities 2, 0, 1 show as 0,
            // 1, 2.
            CheckListItems = new ObservableCollection<DisplayChecklistItem>(checklistItems.OrderBy(i => i.MasterItem.Priority));

        }

        private void AddNewListItem(IMasterChecklistItem item)
        {
            CheckListItems.Add(new DisplayChecklistItem() { MasterItem = item });
        }

        private void CheckTapExecuted(object o)
        {
            var item = o as DisplayChecklistItem;
            if (item == null) return;
            var dataObjectFactory = DependencyService.Get<IDataObjectFactory>();

            // On the first tap for a date with no stored list, the day checklist is created here.
            // It is stamped with the cloud user and the current UTC ticks, and saved at once so
            // the day item below can refer to it.
            if (_currentChecklist == null)
            {
                var checklist = dataObjectFactory.CreateDayChecklist(this._date, DependencyService.Get<ICloudService>().UserId, DateTime.Now.ToUniversalTime().Ticks, this._masterChecklist);
                checklist.Save();
                _currentChecklist = checklist;
            }
            // Each display item gets its own day item on its first tap. The day item is created
            // with false, and the toggle below then flips the display item's Checked.
            if (item.DayItem == null)
            {
                item.DayItem = dataObjectFactory.CreateDayChecklistItem(DateTime.Now.ToUniversalTime().Ticks, _currentChecklist, item.MasterItem, false);
                item.DayItem.Save();
            }


            _currentChecklist.SetIsSynced(false);
            item.Checked = !item.Checked;

            if (item.Checked)
            {
                MetricsManager.TrackEvent(eEventCategory.userAction, "User Action", new Dictionary<string, string>() { { "Action", "Checklist Item Checked" } });
            }else{
                MetricsManager.TrackEvent(eEventCategory.userAction, "User Action", new Dictionary<string, string>() { { "Action", "Checklist Item Cleared" } });
            }


        }

        private void ClearAllExecuted()
        {
            // Only display state is cleared here. No day checklist or day item is created, and the
            // master list, not the day list, is marked unsynced.
            foreach (var item in CheckListItems)
            {
                item.Checked = false;
            }
            _masterChecklist.SetIsSynced(false);
            MetricsManager.TrackEvent(eEventCategory.userAction, "User Action", new Dictionary<string, string>() { { "Action", "All Checklist Items Cleared" } });
        }

        private async void AddItemExecuted()
        {
            await PopupNavigation.Instance.PushAsync(new ModalEntryPage(AppResources.AddNewChecklistItem, AppResources.NewChecklistItem, (name) =>
            {
                var dataObjectFactory = DependencyService.Get<IDataObjectFactory>();
                // The new item's priority is the current master item count: with 4 master items,
                // the new one is given 4.
                var masterItem = dataObjectFactory.CreateMasterChecklistItem(DependencyService.Get<ICloudService>().UserId, DateTime.Now.ToUniversalTime().Ticks, name, _masterChecklist.MasterListItems.Count, _masterChecklist);
                masterItem.Save();
                _masterChecklist.SetIsSynced(false);
                // Appended to the shown collection without re-sorting and without a RefreshList.
                AddNewListItem(masterItem);
            }, "", AppResources.PleaseEnterTitleForNewChecklistItem), true);
            // Recorded once the popup push has been awaited, outside the callback that creates the
            // item.
            MetricsManager.TrackEvent(eEventCategory.userAction, "User Action", new Dictionary<string, string>() { { "Action", "Checklist Item Added" } });
        }

        /// <summary>
        /// Removal is a soft delete. The display item leaves the collection, every master item
        /// ranked after it has MoveUpPriority called, and the master item is flagged deleted and
        /// unsynced. For example, removing priority 2 of items 0 to 4 calls MoveUpPriority on items
        /// 3 and 4.
        /// </summary>
        public void RemoveItem(DisplayChecklistItem item)
        {
            this.CheckListItems.Remove(item);
            var master = item.MasterItem;
            foreach (var checklistItem in _masterChecklist.MasterListItems.Where(i => i.Priority > master.Priority))
            {
                checklistItem.MoveUpPriority();
            }
            master.SetIsDeleted(true);
            master.SetIsSynced(false);
            _masterChecklist.SetIsSynced(false);
            MetricsManager.TrackEvent(eEventCategory.userAction, "User Action", new Dictionary<string, string>() { { "Action", "Checklist Item Deleted" } });
        }

        /// <summary>
        /// Called by the detail page from OnDisappearing. If nothing is checked now but items were
        /// checked on load, it sends "checklist unchecked" with the master list and ListDate. If
        /// something is checked now but nothing was on load, it sends "new list" with the day
        /// checklist a tap created. Any other combination sends nothing. An empty list counts as
        /// all unchecked.
        /// </summary>
        public void SendChangeMessages()
        {
            if (this.CheckListItems.All(i=> !i.Checked) && this._hadCheckedItemsOnLoad)
            {
                MessagingCenter.Send(this, "checklist unchecked", (_masterChecklist, this.ListDate));
                return;
            }
            if (this.CheckListItems.Any(i => i.Checked) && !this._hadCheckedItemsOnLoad)
            {
                MessagingCenter.Send(this, "new list", this._currentChecklist);
            }
        }
        #endregion
    }
}
