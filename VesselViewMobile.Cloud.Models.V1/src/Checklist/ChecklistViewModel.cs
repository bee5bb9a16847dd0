/*
 * Data shapes for a named checklist and its items. A checklist owns a list of items, and each item
 * points back to its parent through RealmChecklistId; both levels carry a soft-delete flag and a
 * long modification stamp.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Checklist
{
	public class ChecklistItemViewModel
	{
		public string RealmId { get; set; }
		public string RealmChecklistId { get; set; }
		public string Name { get; set; }
		public int Priority { get; set; }
		public bool IsDeleted { get; set; }
		public long LastModifiedDate { get; set; }
	}

	public class ChecklistViewModel
	{
		public string RealmId { get; set; }
		public string Name { get; set; }
		public bool IsDeleted { get; set; }
		public long LastModifiedDate { get; set; }
		public List<ChecklistItemViewModel> ChecklistItems { get; set; }
		public ChecklistViewModel()
		{
			// Starting with an empty list lets items be added at once; the list stays non-null
			// unless a null is assigned later.
			ChecklistItems = new List<ChecklistItemViewModel>();
		}
	}
}
