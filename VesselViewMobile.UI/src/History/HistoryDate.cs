using System;
using VesselViewMobile.Globalization;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History
{
    /// <summary>
    /// One day of a history month with the events of that day. Days order by Date.
    /// </summary>
    public class HistoryDate : IComparable
    {
        public DateTime Date { get; set; }

        public string DisplayDate
        {
            get
            {
                return Date.ToString("dddd d", System.Globalization.DateTimeFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()));
            }
        }

        public SortableObservableCollection<ICalendarEvent> Events { get; set; } = new SortableObservableCollection<ICalendarEvent>();

        public int CompareTo(object obj)
        {
            return Date.Date.CompareTo((obj as HistoryDate).Date.Date);
        }
    }
}
