/*
 * Shows one month of history as a collapsible header over a list of dates, sized so that a date's
 * events fit two per row. Tapping the header animates the list height between zero and a computed
 * full height, then flips the month's Expanded flag. A PropertyChanged handler on the bound
 * HistoryMonth sets the arrow rotation and list height to match, including when Expanded is
 * changed elsewhere. The full height is recomputed whenever the month's dates or any date's events
 * change, and is kept in _heightRequest even while collapsed.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History
{
    public partial class TimelineMonthMultiColumnView : ContentView
    {
        public static int HEADER_HEIGHT_REQUEST = 45;
        /// <summary>
        /// Full expanded height of DatesList from the last CalculateHeightRequest call; the open
        /// animation and the Expanded handler restore the list to this value.
        /// </summary>
        private int _heightRequest;
        /// <summary>
        /// The month and delegate currently subscribed; the lambda is kept in a field so the same
        /// instance can be removed with -= when the binding context changes.
        /// </summary>
        private HistoryMonth _subscribedMonth;
        private PropertyChangedEventHandler _monthPropertyChanged;

        public TimelineMonthMultiColumnView()
        {
            InitializeComponent();
            HeaderStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Expanded still holds the old value here, so an expanded month closes: the
                    // arrow turns back to 0 degrees over 250 ms and the height runs from
                    // _heightRequest to 0 in 16 ms steps over 300 ms.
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

            // Clears the selection right after it is made, so no date row stays selected.
            DatesList.ItemSelected += (sender, args) => DatesList.SelectedItem = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Detaches from the previous month first, so its Expanded changes no longer drive this
            // view.
            if (_subscribedMonth != null)
            {
                _subscribedMonth.PropertyChanged -= _monthPropertyChanged;
                _subscribedMonth = null;
            }
            if (BindingContext == null)
            {
                return;
            }
            // The full height is set first; the collapsed branch below overrides the list height
            // with 0 while _heightRequest keeps the full value.
            DatesList.HeightRequest = _heightRequest = CalculateHeightRequest();

            (BindingContext as HistoryMonth).Dates.CollectionChanged += (b, c) =>
            {
                // Added or removed dates change the total, and each current date gets an Events
                // handler so that event changes also recompute it.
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
            // Sets the arrow and height without animation to match the incoming month's state.
            if ((BindingContext as HistoryMonth).Expanded)
            {
                MonthExpander.Rotation = 180;
            }
            else
            {
                MonthExpander.Rotation = 0;
                DatesList.HeightRequest = 0;
            }

            _monthPropertyChanged = (sender, args) =>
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
            };
            _subscribedMonth = BindingContext as HistoryMonth;
            _subscribedMonth.PropertyChanged += _monthPropertyChanged;
        }

        private int CalculateHeightRequest()
        {
            var result = 0;
            foreach (var date in (BindingContext as HistoryMonth).Dates)
            {
                // Events are laid out two per row, rounding half up: 3 events give 1.5, which
                // rounds to 2 rows.
                var rows = (int)Math.Round(date.Events.Count / 2.0, MidpointRounding.AwayFromZero);
                // For 3 events this adds 55*2 + 6*1 + 45 + 10 = 171; a date with no events adds
                // 49, since rows - 1 is -1.
                result += 55 * rows + 6 * (rows - 1) + 45 + 10;
            }
            return result + 10;
        }
    }
}
