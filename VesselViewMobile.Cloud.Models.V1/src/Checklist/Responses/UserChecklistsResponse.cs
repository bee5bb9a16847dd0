/*
 * Response holding a user's checklists; the constructor starts the list empty.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Checklist.Responses
{
	public class UserChecklistsResponse
	{
		public UserChecklistsResponse()
		{
			Checklists = new List<ChecklistViewModel>();
		}
		public string UserId { get; set; }
		public List<ChecklistViewModel> Checklists { get; set; }
	}
}
