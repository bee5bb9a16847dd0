/*
 * Scrollable history timeline that keeps two stacks of month views in step: single-column views in
 * CalendarContainerView and two-column views in CalendarContainerViewLandscape, with the view
 * model's Landscape flag choosing which one is checked for scrolling. Setting Items rebuilds both
 * stacks through ReloadDates and subscribes to later changes in the collection. ReloadDates reuses
 * existing child views and carries each month's Expanded state across by its Date. When the
 * content size changes after the last month is expanded, the view scrolls that month into view
 * once. Reaching the bottom reveals LoadMoreButton while HasMoreEvents is true, and clicking it
 * runs GetMoreCommand.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History
{
    public partial class TimelineView : ScrollView
    {
        public static readonly BindableProperty GetMoreCommandProperty =
            BindableProperty.Create(
                nameof(GetMoreCommand),
                typeof(ICommand),
                typeof(TimelineView));

        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(
                nameof(Items),
                typeof(ObservableCollection<HistoryMonth>),
                typeof(TimelineView));

        /// <summary>
        /// True once the view has scrolled to an expanded last month; cleared when that month
        /// collapses, so the next expansion scrolls again.
        /// </summary>
        private bool _isLastExpanded;
        /// <summary>
        /// True while each stack holds only the no-events label instead of month views.
        /// </summary>
        private bool _isNoEventsLabelShowing;

        public TimelineView()
        {
            InitializeComponent();
            Scrolled += CalendarListView_Scrolled;
        }

        private void CalendarListView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Anything within one unit of the bottom counts as the end: with content 2000 high and
            // a viewport of 800, the button shows once ScrollY reaches 1199.
            if (ScrollY >= ContentSize.Height - Height - 1 && (BindingContext as HistoryMainViewModel).HasMoreEvents)
            {
                LoadMoreButton.IsVisible = true;
                return;
            }

            LoadMoreButton.IsVisible = false;
        }

        private void LoadMoreButtonClicked(object sender, System.EventArgs args)
        {
            // Passes true as the command parameter.
            GetMoreCommand.Execute(true);
        }

        public ICommand GetMoreCommand
        {
            get { return (ICommand)GetValue(GetMoreCommandProperty); }
            set { SetValue(GetMoreCommandProperty, value); }
        }

        public ObservableCollection<HistoryMonth> Items
        {
            get { return (ObservableCollection<HistoryMonth>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        protected override async void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Items))
            {
                // Reloads for the new collection, then reloads again after each change to it.
                ReloadDates();
                Items.CollectionChanged += (b, c) => { ReloadDates(); };
            }

            if (propertyName == nameof(ContentSize))
            {
                // Checks the stack that matches the view model's current orientation.
                StackLayout activeLayout = (BindingContext as HistoryMainViewModel).Landscape ? CalendarContainerViewLandscape : CalendarContainerView;
                // Skipped while the label is showing, because the last child is then a label
                // rather than a month view; the scroll happens only when the content is taller
                // than the viewport.
                if (!_isNoEventsLabelShowing && !_isLastExpanded && (activeLayout.Children.Last().BindingContext as HistoryMonth).Expanded)
                {
                    var contentSize = ContentSize;
                    if (contentSize.Height > Height)
                    {
                        await ScrollToAsync(activeLayout.Children.Last(), ScrollToPosition.Start, true);
                        // Marks the scroll as done, so later ContentSize changes while the last
                        // month stays expanded do not repeat it.
                        _isLastExpanded = true;
                    }
                }

                if (!_isNoEventsLabelShowing && _isLastExpanded && !(activeLayout.Children.Last().BindingContext as HistoryMonth).Expanded)
                {
                    _isLastExpanded = false;
                }
            }
        }

        private void ReloadDates()
        {
            // The label is each stack's only child, so removing index 0 empties both stacks.
            if (_isNoEventsLabelShowing)
            {
                CalendarContainerView.Children.RemoveAt(0);
                CalendarContainerViewLandscape.Children.RemoveAt(0);
                _isNoEventsLabelShowing = false;
            }

            // An empty collection replaces all month views with a centred no-events label in both
            // stacks.
            if (!Items.Any())
            {
                if (CalendarContainerView.Children.Any())
                {
                    CalendarContainerView.Children.Clear();
                    CalendarContainerViewLandscape.Children.Clear();
                }
                _isNoEventsLabelShowing = true;
                CalendarContainerView.Children.Add(new ExtendedLabel { Text = Globalization.Resx.AppResources.NoEvents, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, TextColor = Color.White });
                CalendarContainerViewLandscape.Children.Add(new ExtendedLabel { Text = Globalization.Resx.AppResources.NoEvents, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, TextColor = Color.White });
                LoadMoreButton.IsVisible = (BindingContext as HistoryMainViewModel).HasMoreEvents;
                return;
            }

            // Expanded flags keyed by month Date, read from the portrait stack before any child is
            // removed or rebound; a duplicate Date keeps the last flag seen.
            var monthExpanded = new System.Collections.Generic.Dictionary<System.DateTime, bool>();
            foreach (var child in CalendarContainerView.Children)
            {
                var monthElement = child.BindingContext as HistoryMonth;
                monthExpanded[monthElement.Date] = monthElement.Expanded;
            }
            // Surplus views are removed from the front: with 5 views and 3 items, 2 views go and
            // the remaining 3 are rebound to Items[0] through Items[2].
            if (CalendarContainerView.Children.Count > Items.Count)
            {
                for (var i = CalendarContainerView.Children.Count - Items.Count; i > 0; i--)
                {
                    CalendarContainerView.Children.RemoveAt(0);
                    CalendarContainerViewLandscape.Children.RemoveAt(0);
                }
            }
            for (var i = 0; i < Items.Count; i++)
            {
                if (CalendarContainerView.Children.Count > i)
                {
                    // Expanded is restored before rebinding because the month views read it in
                    // OnBindingContextChanged to set their arrow and height.
                    if (monthExpanded.TryGetValue(Items[i].Date, out var expanded))
                    {
                        Items[i].Expanded = expanded;
                    }
                    CalendarContainerView.Children[i].BindingContext = Items[i];
                    CalendarContainerViewLandscape.Children[i].BindingContext = Items[i];
                }
                else
                {
                    // New views are appended to both stacks so that index i matches Items[i] in
                    // each.
                    CalendarContainerView.Children.Add(new TimelineMonthView { BindingContext = Items[i] });
                    CalendarContainerViewLandscape.Children.Add(new TimelineMonthMultiColumnView { BindingContext = Items[i] });
                }
            }
            LoadMoreButton.IsVisible = (BindingContext as HistoryMainViewModel).HasMoreEvents;
        }
    }
}
