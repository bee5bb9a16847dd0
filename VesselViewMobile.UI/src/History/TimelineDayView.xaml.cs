using System;
using System.Collections.Generic;
using System.Linq;
using VesselViewMobile.Core.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimelineDayView : ContentView
	{
		public TimelineDayView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			if (BindingContext == null)
			{
				return;
			}

			{
				(BindingContext as HistoryDate).Events.CollectionChanged +=
					new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Refresh);

				Refresh(this, null);
			}
		}

		/// <summary>
		/// Reuses existing child views by rebinding them in order instead of recreating them.
		/// </summary>
		void Refresh(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// only interested in removals, adds and modifications will be handled below
			if (e?.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				var viewToRemove = DaySection.Children.FirstOrDefault(view => view.BindingContext == e.OldItems[0]);
				if (viewToRemove != null)
				{
					DaySection.Children.Remove(viewToRemove);
				}
				// nothing more to do? everything else process normal?
				return;
			}

			SortableObservableCollection<ICalendarEvent> events = (BindingContext as HistoryDate).Events;

			// remove any that are not in the collection anymore
			if (DaySection.Children.Count > events.Count)
			{
				// remove any that need to be removed
				int leftover = DaySection.Children.Count - events.Count;

				while (leftover > 0)
				{
					DaySection.Children.RemoveAt(0);

					leftover--;
				}
			}

			// Child i is always bound to events[i]. New views are appended only when events
			// outnumber children.
			for (int i = 0; i < events.Count; i++)
			{
				// anytime we see a new event
				if (DaySection.Children.Count > i)
				{
					DaySection.Children[i].BindingContext = events[i];
				}
				else
				{
					DaySection.Children.Add(new TimelineEventView()
						{BindingContext = events[i]});
				}
			}
		}
	}
}
