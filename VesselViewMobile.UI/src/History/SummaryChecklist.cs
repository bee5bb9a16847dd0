/*
 * Wraps one day's checklist as a timeline event. The constructor copies the checklist's date and a
 * shared calendar icon into the base event fields, and the summary line and description read from
 * the wrapped checklist.
 */
using System;
using GenericDataAccess.Checklist;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History
{
	public class SummaryChecklist : BaseSummaryEvent
	{
		private static FileImageSource _calendarIcon = new FileImageSource {File = "ChecklistCalendarIcon.png"};

		public SummaryChecklist(IDayChecklist source)
		{
			InnerChecklist = source;

			Icon = _calendarIcon;
			Type = CalendarEventType.Checklist;
			ShowTime = _showDates;
			EventTimeStamp = InnerChecklist.Date.DateTime;

			HasImage = false;
		}

	public IDayChecklist InnerChecklist { get; set; }

	/// <summary>
	/// When the inherited _showDates flag is set, this shows the short date pattern instead of the
	/// short time.
	/// </summary>
	public override string SummaryLine1 => _showDates ? EventTimeStamp.ToString("d") : EventTimeStamp.ToString("t");

	public override string Description => InnerChecklist.Parent.NameLocalized;
	} // public class SummaryChecklist : BaseSummaryEvent
} // namespace VesselViewMobile.UI.Features.History
