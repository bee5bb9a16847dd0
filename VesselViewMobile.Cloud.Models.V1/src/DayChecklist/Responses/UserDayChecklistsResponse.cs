/*
 * Response listing a user's day checklists; the constructor creates the list empty.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.DayChecklist.Responses
{
	public class UserDayChecklistsResponse
	{
		public UserDayChecklistsResponse()
		{
			DayChecklists = new List<DayChecklistViewModel>();
		}
		public string UserId { get; set; }
		public List<DayChecklistViewModel> DayChecklists { get; set; }
	}
}
