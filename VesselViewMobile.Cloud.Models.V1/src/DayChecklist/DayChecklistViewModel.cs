/*
 * Shapes for a dated instance of a checklist. A day checklist refers to its master checklist by
 * RealmMasterChecklistId and holds items. Each item refers back to the day checklist and to a
 * master item, and records whether it was checked.
 */
using System;
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.DayChecklist
{
	public class DayChecklistItemViewModel
	{
		public string RealmId { get; set; }
		public string RealmDayChecklistId { get; set; }
		public string RealmMasterListItemId { get; set; }
		public bool Checked { get; set; }
		public bool IsDeleted { get; set; }
		public long LastModifiedDate { get; set; }
	}

	public class DayChecklistViewModel
	{
		public string RealmId { get; set; }
		public string RealmMasterChecklistId { get; set; }
		public string Name { get; set; }
		public DateTime Date { get; set; }
		public List<DayChecklistItemViewModel> DayChecklistItems { get; set; }
		public bool IsDeleted { get; set; }
		public long LastModifiedDate { get; set; }
		public DayChecklistViewModel()
		{
			// Starts empty, so items can be added without a null check.
			DayChecklistItems = new List<DayChecklistItemViewModel>();
		}
	}
}
