/*
 * Lays out a day's events in a two-column grid. Every child view and row is rebuilt whenever the
 * bound HistoryDate's event collection reports a change.
 */
using System;
using System.Collections.Specialized;
using VesselViewMobile.Core.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimelineDayMultiColumnView : ContentView
	{
		public TimelineDayMultiColumnView()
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

				// This builds the grid for the current contents once, because CollectionChanged
				// fires only on later changes.
				Refresh(this, null);
			}
		}

		void Refresh(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			DaySection.Children.Clear();
			DaySection.RowDefinitions.Clear();

			SortableObservableCollection<ICalendarEvent> events = (BindingContext as HistoryDate).Events;

			// The row count is half the event count rounded up: 5 events give 2.5, which rounds
			// away from zero to 3 rows.
			int numRows = (int) Math.Round(events.Count / 2.0, MidpointRounding.AwayFromZero);
			for (int i = 0; i < numRows; i++)
			{
				DaySection.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});
			}

			// Events fill left then right and move to the next row after column 1, so indices 0
			// and 1 go in row 0 and indices 2 and 3 go in row 1.
			int column = 0, row = 0;
			foreach (var calEvent in events)
			{
				TimelineEventView te = new TimelineEventView()
				{
					BindingContext = calEvent
				};
				DaySection.Children.Add(te, column, row);

				if (column == 1)
				{
					column = 0;
					row++;
				}
				else
				{
					column = 1;
				}
			}
		}
	}
}
