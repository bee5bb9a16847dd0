using System;
using System.Runtime.CompilerServices;
using GenericDataAccess;
using Xamarin.Forms;
using VesselViewMobile.Shared.Device;

namespace VesselViewMobile.UI.Features.History
{
	public abstract class BaseSummaryEvent : ICalendarEvent, IComparable, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// True only when running on Android and the reported OS version starts with "4".
		/// Subclasses then put a date into SummaryLine1 instead of showing the time alone.
		/// </summary>
		internal bool _showDates = (Device.RuntimePlatform == "Android") &&
		                           (DependencyService.Get<IDeviceInfo>().OsVersion.StartsWith("4"));

		public Xamarin.Forms.ImageSource Icon { get; set; }
		public CalendarEventType Type { get; internal set; }

		// some types of events might not have a description 
		public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

		// some types of events might not have a pic included
		public bool HasImage { get; internal set; }

		public bool ShowTime { get; internal set; }

		public DateTime EventTimeStamp { get; internal set; }

		public abstract string Description { get; }
		public abstract string SummaryLine1 { get; }

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Event is only comparable with another like type. that's why we need the cast
		/// to use it with List.Sort(), you'll need to implement the comparison
		/// in the comparator, or implement IComparable (and CompareTo()) in the class itself
		/// </summary>
		public int CompareTo(object obj)
		{
			// Orders by EventTimeStamp only, so events with equal timestamps compare equal. obj
			// must be an ICalendarEvent: null or any other type ends in a NullReferenceException.
			return this.EventTimeStamp.CompareTo((obj as ICalendarEvent).EventTimeStamp);
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	} // public abstract class BaseSummaryEvent : ICalendarEvent, IComparable, INotifyPropertyChanged
} // namespace VesselViewMobile.UI.Features.History
