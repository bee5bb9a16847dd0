using System;

namespace VesselViewMobile.UI.Features.History
{
    /// <summary>
    /// One entry of the history timeline; entries order by EventTimeStamp.
    /// </summary>
    public interface ICalendarEvent : IComparable
    {
        CalendarEventType Type { get; }
        DateTime EventTimeStamp { get; }
    }
}
