/*
 * Responses for performance runs: a leaderboard list with no user id, and a single user's runs.
 * Each constructor creates its list empty.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun.Responses
{
	public class PerformanceRunLeaderboardResponse
	{
		public PerformanceRunLeaderboardResponse()
		{
			Data = new List<LeaderboardPerformanceRunViewModel>();
		}
		public List<LeaderboardPerformanceRunViewModel> Data { get; set; }
	}

	public class UserPerformanceRunsResponse
	{
		public UserPerformanceRunsResponse()
		{
			PerformanceRuns = new List<PerformanceRunViewModel>();
		}
		public string UserId { get; set; }
		public List<PerformanceRunViewModel> PerformanceRuns { get; set; }
	}
}
