/*
 * Two shapes for a timed speed run. One is the user's own record, with realm ids, a boat link and
 * a soft-delete flag. The other is a leaderboard entry that shows a user name instead of ids.
 * Speed and Time are integers in both.
 */
using System;

namespace VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun
{
	public class LeaderboardPerformanceRunViewModel
	{
		public string UserName { get; set; }
		public string BoatName { get; set; }
		public int Speed { get; set; }
		public int Time { get; set; }
		public string Notes { get; set; }
		public DateTime Timestamp { get; set; }

		public long LastModifiedDate { get; set; }
	}

	public class PerformanceRunViewModel
	{
		public string UserId { get; set; }
		public string BoatName { get; set; }
		public string RealmId { get; set; }
		public string RealmBoatProfileId { get; set; }
		public int Speed { get; set; }
		public int Time { get; set; }
		public string Notes { get; set; }
		public DateTime Timestamp { get; set; }
		public bool IsDeleted { get; set; }

		public long LastModifiedDate { get; set; }
	}
}
