/*
 * Shows one month of history as a collapsible header over a list of dates, with each event on its
 * own row. Tapping the header animates the list height between zero and the computed full height,
 * then flips the bound HistoryMonth's Expanded flag. ExpandIfNeeded is subscribed to that month's
 * PropertyChanged and sets the arrow rotation and height to the new state. OnPropertyChanging
 * removes that subscription from the outgoing binding context before OnBindingContextChanged adds
 * it to the new one. The full height in _heightRequest is recomputed whenever the month's dates or
 * any date's events change.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History
{
    public partial class TimelineMonthView : ContentView
    {
        public static int HEADER_HEIGHT_REQUEST = 45;
        /// <summary>
        /// Full expanded height of DatesList, kept even while collapsed so that expanding can
        /// restore it.
        /// </summary>
        private int _heightRequest;

        public TimelineMonthView()
        {
            InitializeComponent();
            HeaderStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Expanded is still the old value here; an expanded month closes over 300 ms
                    // and a collapsed one opens over 250 ms, both running from or to
                    // _heightRequest in 16 ms steps.
                    if ((BindingContext as HistoryMonth).Expanded)
                    {
                        MonthExpander.RotateTo(0, 250, Easing.SinInOut);
                        var animation = new Animation(h => DatesList.HeightRequest = h, _heightRequest, 0, Easing.SinInOut);
                        animation.Commit(DatesList, "DatesListCloseAnimation", 16, 300, Easing.SinInOut);
                    }
                    else
                    {
                        MonthExpander.RotateTo(180, 250, Easing.SinInOut);
                        var animation = new Animation(h => DatesList.HeightRequest = h, 0, _heightRequest, Easing.SinInOut);
                        animation.Commit(DatesList, "DatesListOpenAnimation", 16, 250, Easing.SinInOut);
                    }
                    (BindingContext as HistoryMonth).Expanded = !(BindingContext as HistoryMonth).Expanded;
                })
            });

            HeaderStack.HeightRequest = HEADER_HEIGHT_REQUEST;

            DatesList.ItemSelected += (sender, args) => DatesList.SelectedItem = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
            {
                return;
            }
            // The collapsed branch below overrides the list height with 0 but leaves
            // _heightRequest at the full value.
            DatesList.HeightRequest = _heightRequest = CalculateHeightRequest();

            (BindingContext as HistoryMonth).Dates.CollectionChanged += (b, c) =>
            {
                // Added or removed dates change the total; each current date also gets an Events
                // handler so that event changes recompute it too.
                DatesList.HeightRequest = _heightRequest = CalculateHeightRequest();
                foreach (var date in (BindingContext as HistoryMonth).Dates)
                {
                    date.Events.CollectionChanged += (e, f) =>
                    {
                        DatesList.HeightRequest = _heightRequest = CalculateHeightRequest();
                    };
                }
            };
            foreach (var date in (BindingContext as HistoryMonth).Dates)
            {
                date.Events.CollectionChanged += (e, f) =>
                {
                    DatesList.HeightRequest = _heightRequest = CalculateHeightRequest();
                };
            }
            // Matches the arrow and list height to the incoming month without animation.
            if ((BindingContext as HistoryMonth).Expanded)
            {
                MonthExpander.Rotation = 180;
            }
            else
            {
                MonthExpander.Rotation = 0;
                DatesList.HeightRequest = 0;
            }

            (BindingContext as HistoryMonth).PropertyChanged += ExpandIfNeeded;
        }

        /// <summary>
        /// Runs whenever the bound month's Expanded changes, whether from the header tap or from
        /// TimelineView restoring a month's state in ReloadDates; other property names are ignored.
        /// </summary>
        private void ExpandIfNeeded(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(HistoryMonth.Expanded))
            {
                if ((sender as HistoryMonth).Expanded)
                {
                    MonthExpander.Rotation = 180;
                    DatesList.HeightRequest = _heightRequest;
                }
                else
                {
                    MonthExpander.Rotation = 0;
                    DatesList.HeightRequest = 0;
                }
            }
        }

        protected override void OnPropertyChanging(string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);

            // BindingContext still holds the outgoing month at this point, so the handler is
            // removed from that month; a method group is used so that -= matches the handler added
            // in OnBindingContextChanged.
            if (propertyName == nameof(BindingContext) && BindingContext != null)
            {
                (BindingContext as HistoryMonth).PropertyChanged -= ExpandIfNeeded;
            }
        }

        private int CalculateHeightRequest()
        {
            var result = 0;
            foreach (var date in (BindingContext as HistoryMonth).Dates)
            {
                // Each event takes its own row: 2 events add 55*2 + 6*1 + 45 + 10 = 171, and a
                // date with no events adds 49.
                var rows = date.Events.Count;
                result += 55 * rows + 6 * (rows - 1) + 45 + 10;
            }
            return result + 10;
        }
    }
}
