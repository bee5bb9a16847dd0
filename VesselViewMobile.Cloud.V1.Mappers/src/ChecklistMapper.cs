/*
 * Turns master checklists and per-day checklists, with their items, into cloud view models. Each
 * list overload loops over its input and calls the matching single-checklist MapToViewModel. That
 * method builds the item view models first and then wraps them in the parent, linking every item
 * back to its checklist by Realm id. The casts to the Realm classes mean only Realm-backed
 * checklists and items can be mapped.
 */
using RealmDAL.Models.Checklist;
using System.Collections.Generic;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist;

namespace VesselViewMobile.Cloud.V1.Mappers
{
    public static class ChecklistMapper
    {
        /// <summary>
        /// The compiler picks this overload or the day-checklist one from the list's element type.
        /// Order and count are preserved.
        /// </summary>
        public static List<ChecklistViewModel> MapToViewModels(this List<GenericDataAccess.Checklist.IMasterChecklist> checklists)
        {
            var result = new List<ChecklistViewModel>();

            foreach (var checklist in checklists)
            {
                result.Add(checklist.MapToViewModel());
            }

            return result;
        }

        /// <summary>
        /// Every master item must be a RealmMasterChecklistItem. The `as` cast gives null for any
        /// other implementation, and reading MasterChecklistId from that null throws.
        /// </summary>
        public static ChecklistViewModel MapToViewModel(this GenericDataAccess.Checklist.IMasterChecklist list)
        {
            var items = new List<ChecklistItemViewModel>();

            foreach (var item in list.MasterListItems)
            {
                items.Add(new ChecklistItemViewModel
                {
                    Name = item.Name,
                    IsDeleted = item.IsDeleted,
                    Priority = item.Priority,
                    RealmId = item.Id,
                    RealmChecklistId = (item as RealmMasterChecklistItem).MasterChecklistId,
                    LastModifiedDate = item.LastModifiedDate
                });
            }

            return new ChecklistViewModel
            {
                RealmId = list.Id,
                IsDeleted = list.IsDeleted,
                Name = list.Name,
                ChecklistItems = items,
                LastModifiedDate = list.LastModifiedDate
            };
        }

        public static List<DayChecklistViewModel> MapToViewModels(this List<GenericDataAccess.Checklist.IDayChecklist> checklists)
        {
            var result = new List<DayChecklistViewModel>();

            foreach (var checklist in checklists)
            {
                result.Add(checklist.MapToViewModel());
            }

            return result;
        }

        /// <summary>
        /// Each day item must be a RealmDayChecklistItem with a non-null Parent, because both are
        /// dereferenced without checks. The checklist itself must be a RealmDayChecklist for the
        /// same reason.
        /// </summary>
        public static DayChecklistViewModel MapToViewModel(this GenericDataAccess.Checklist.IDayChecklist list)
        {
            var items = new List<DayChecklistItemViewModel>();

            // Items come from GetItems() rather than a property, and each item's parent id is read
            // from item.Parent instead of from the list being mapped.
            foreach (var item in list.GetItems())
            {
                items.Add(new DayChecklistItemViewModel
                {
                    IsDeleted = item.IsDeleted,
                    RealmMasterListItemId = (item as RealmDayChecklistItem).MasterListItemId,
                    RealmId = item.Id,
                    RealmDayChecklistId = item.Parent.Id,
                    Checked = item.Checked,
                    LastModifiedDate = item.LastModifiedDate
                });
            }

            // Name comes from the parent master checklist through a null-conditional, so a day
            // list with no parent gets a null Name rather than throwing. Taking .Date sets the
            // time to midnight, so 14:35 and 09:00 on the same day give the same Date.
            return new DayChecklistViewModel
            {
                RealmId = list.Id,
                IsDeleted = list.IsDeleted,
                Name = list.Parent?.Name,
                Date = list.Date.Date,
                RealmMasterChecklistId = (list as RealmDayChecklist).MasterChecklistId,
                DayChecklistItems = items,
                LastModifiedDate = list.LastModifiedDate
            };
        }
    }
}
