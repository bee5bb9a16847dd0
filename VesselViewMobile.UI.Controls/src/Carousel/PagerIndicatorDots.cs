/*
 * Builds the dot row again whenever ItemsSource is replaced or, for an observable collection,
 * changes, and only recolours the dots when SelectedItem changes; BuildDots ends by calling
 * UpdateDots so a fresh row shows the selection at once.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Carousel
{
    /// <summary>
    /// One dot for each item of ItemsSource; the dot of SelectedItem is solid, the others faint.
    /// </summary>
    public class PagerIndicatorDots : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(PagerIndicatorDots), null,
                propertyChanged: (bindable, oldValue, newValue) => ((PagerIndicatorDots)bindable).OnItemsSourceChanged(oldValue as IList));

        /// <summary>
        /// Created without a binding mode, so it defaults to one-way: the dots follow the selection
        /// but never set it.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PagerIndicatorDots), null,
                propertyChanged: (bindable, oldValue, newValue) => ((PagerIndicatorDots)bindable).UpdateDots());

        public PagerIndicatorDots()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            Spacing = 8;
        }

        /// <summary>
        /// Read only by BuildDots, so a change here shows only after ItemsSource or its contents
        /// change next.
        /// </summary>
        public double DotSize { get; set; } = 10;

        public Color DotColor { get; set; } = Color.White;

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Detaching from the old collection keeps a replaced list from rebuilding these dots.
        /// </summary>
        private void OnItemsSourceChanged(IList oldItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnItemsChanged;
            }
            if (ItemsSource is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnItemsChanged;
            }

            BuildDots();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildDots();
        }

        private void BuildDots()
        {
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                // A CornerRadius of half the size rounds the square into a circle: a DotSize of 10
                // gives radius 5.
                Children.Add(new BoxView
                {
                    WidthRequest = DotSize,
                    HeightRequest = DotSize,
                    CornerRadius = DotSize / 2,
                    Color = DotColor,
                    VerticalOptions = LayoutOptions.Center
                });
            }

            UpdateDots();
        }

        private void UpdateDots()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                // Dot i matches ItemsSource[i] because BuildDots adds one per item in order;
                // Equals lights every dot whose item equals SelectedItem, and none when the
                // selection is not in the list.
                Children[i].Opacity = ItemsSource != null && Equals(ItemsSource[i], SelectedItem) ? 1 : 0.3;
            }
        }
    }
}
