/*
 * On platforms other than Android, the cell watches the Events of its bound HistoryDate. It raises
 * a shared static event whenever that collection changes and still holds items.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelfSizingViewCell : ViewCell
    {
        /// <summary>
        /// Static, so one subscriber hears changes from every cell instance.
        /// </summary>
        public static event Action ViewCellSizeChangedEvent;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (Device.RuntimePlatform == Device.Android)
                return;

            if (!(BindingContext is HistoryDate date))
                return;

            date.Events.CollectionChanged += (sender, args) =>
            {
                // Ignores changes that arrive after the cell has lost its binding context.
                if (BindingContext == null)
                    return;

                var events = sender as SortableObservableCollection<ICalendarEvent>;

                if (events != null && events.Any())
                {
                    ViewCellSizeChangedEvent?.Invoke();
                }
            };
        }

        public SelfSizingViewCell()
        {
            InitializeComponent();
        }
    }
}
