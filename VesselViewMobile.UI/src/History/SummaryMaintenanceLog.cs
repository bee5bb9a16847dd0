/*
 * Wraps a maintenance log entry as a timeline event, stamped with the service date in local time.
 * Each read of the summary line looks up the boat profile by the entry's profile id, and the
 * description combines the service hours with any notes.
 */
using System;
using GenericDataAccess;
using GenericDataAccess.Profile.Maintenance;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History
{
	public class SummaryMaintenanceLog : BaseSummaryEvent
	{
		private static FileImageSource _maintIcon = new FileImageSource { File = "MomentMaint_100_alt.png" };

		public SummaryMaintenanceLog(IMaintenanceLogEntry source)
		{
			InnerMaintLog = source;

			Icon = _maintIcon;
			Type = CalendarEventType.Maintenance;
			ShowTime = true;
			EventTimeStamp = InnerMaintLog.DateOfService.LocalDateTime;

			HasImage = false;
		}

		public IMaintenanceLogEntry InnerMaintLog { get; set; }

		public override string SummaryLine1
		{
			get
			{
				// The repository lookup runs on every read of this property. A missing profile
				// leaves boatName null, so the line then ends with " - ".
				var boatProfile = DependencyService.Get<IRepositoryHelper>().GetByKey<GenericDataAccess.Profile.IBoatProfile>(
				InnerMaintLog.ProfileId);
				var boatName = boatProfile?.BoatName;

				return (_showDates ? EventTimeStamp.ToString("g") : EventTimeStamp.ToString("t")) + $" - {boatName}";
			}
		}

		/// <summary>
		/// For example, 120 hours with the notes "Oil change" gives "120 &lt;hours abbreviation&gt;
		/// : Oil change". Blank notes drop the " : " separator.
		/// </summary>
		public override string Description => $"{InnerMaintLog.HoursAtService} { AppResources.HoursAbbreviation}{(string.IsNullOrWhiteSpace(InnerMaintLog.Notes) ? "" : " : " + InnerMaintLog.Notes)}";
	} // public class SummaryMaintenanceLog
} // namespace VesselViewMobile.UI.Features.History
