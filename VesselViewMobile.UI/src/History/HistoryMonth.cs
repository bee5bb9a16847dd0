/*
 * Groups history dates under one calendar month identified by Month and Year. It exposes a
 * localized month label, a first-of-month Date, a sortable collection of dates and an Expanded
 * flag for bound views. CompareTo orders months by date, which lets a SortableObservableCollection
 * of months sort them.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using VesselViewMobile.Globalization;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History
{
    public class HistoryMonth : BaseViewModel, IComparable
    {
        private bool _expanded;

        public int Month { get; set; }
        public int Year { get; set; }

        public string DisplayDate
        {
            get
            {
                // The month name comes from the culture returned by the ILocalize service. Month
                // must be 1–12, or the DateTime constructor throws.
                return new DateTime(Year, Month, 1).ToString("MMMM yyyy", System.Globalization.DateTimeFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()));
            }
        }

        public DateTime Date
        {
            get
            {
                return new DateTime(Year, Month, 1);
            }
        }

        public SortableObservableCollection<HistoryDate> Dates { get; set; } = new SortableObservableCollection<HistoryDate>();

        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                // Notifies only on an actual change, so setting the same value raises no event.
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged(nameof(Expanded));
                }
            }
        }

        public int CompareTo(object obj)
        {
            // Comparing first-of-month dates orders months chronologically, year first and then
            // month.
            return Date.Date.CompareTo((obj as HistoryMonth).Date.Date);
        }
    }
}
