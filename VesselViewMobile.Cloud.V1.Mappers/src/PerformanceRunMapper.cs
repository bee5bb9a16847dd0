/*
 * Converts stored performance runs to cloud V1 view models; the list method maps each element
 * through the single-run method.
 */
namespace VesselViewMobile.Cloud.V1.Mappers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using GenericDataAccess.Performance;
	using GenericDataAccess.Profile;
	using VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun;

	public static class PerformanceRunMapper
	{
		public static PerformanceRunViewModel MapToViewModel(this IPerformanceRun run)
		{
			// A null BoatName becomes an empty string. Timestamp is rebuilt from the tick count of
			// TimestampLocal, which gives a DateTime of kind Unspecified.
			return new PerformanceRunViewModel()
			{
				UserId = run.UserId, 
				IsDeleted = run.IsDeleted, 
				Notes = run.Notes, 
				BoatName = run.BoatName ?? "",
				RealmId = run.Id, 
				Timestamp = new DateTime(run.TimestampLocal.Ticks), 
				Speed = run.Speed, 
				RealmBoatProfileId = run.ProfileId, 
				Time = run.Time, 
				LastModifiedDate = run.LastModifiedDate
			};
		}

		public static List<PerformanceRunViewModel> MapToViewModel(this List<IPerformanceRun> list)
		{
			// Null or empty input returns a new empty list instead of throwing.
			if (list != null && list.Count > 0)
			{
				return list.Select(dm => dm.MapToViewModel()).ToList();
			}

			return new List<PerformanceRunViewModel>();
		}
	}
}
