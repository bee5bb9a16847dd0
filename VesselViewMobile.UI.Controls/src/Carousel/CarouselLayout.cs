using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Carousel
{
    /// <summary>
    /// A horizontal pager: one page a screen wide for each item of ItemsSource, built from
    /// ItemTemplate with the item as its binding context. SelectedItem is the page shown; setting
    /// it scrolls there, and a swipe that settles on another page sets it.
    /// </summary>
    public class CarouselLayout : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CarouselLayout), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselLayout)bindable).OnItemsSourceChanged(oldValue as IList));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselLayout), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselLayout)bindable).ScrollToSelected());

        private readonly StackLayout _stack;

        public CarouselLayout()
        {
            Orientation = ScrollOrientation.Horizontal;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            _stack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            Content = _stack;
            Scrolled += OnScrolled;
        }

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

        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// The index of SelectedItem in ItemsSource, -1 when there is none.
        /// </summary>
        public int SelectedIndex
        {
            get { return ItemsSource?.IndexOf(SelectedItem) ?? -1; }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            foreach (var page in _stack.Children)
            {
                page.WidthRequest = width;
            }

            ScrollToSelected();
        }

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

            BuildPages();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildPages();
        }

        private void BuildPages()
        {
            // A page's view can have one parent only, so the old pages let go of theirs first.
            foreach (var old in _stack.Children)
            {
                if (old is ContentView oldPage)
                {
                    oldPage.Content = null;
                }
            }
            _stack.Children.Clear();

            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                var page = (View)ItemTemplate.CreateContent();
                page.BindingContext = item;
                if (Width > 0)
                {
                    page.WidthRequest = Width;
                }
                _stack.Children.Add(page);
            }

            ScrollToSelected();
        }

        /// <summary>
        /// Jumps (without animation, so no page is passed on the way) to the selected page; an
        /// item not in ItemsSource moves nothing.
        /// </summary>
        private void ScrollToSelected()
        {
            var index = SelectedIndex;
            if (index < 0 || Width <= 0)
            {
                return;
            }

            var x = index * Width;
            if (ScrollX != x)
            {
                _ = ScrollToAsync(x, 0, false);
            }
        }

        /// <summary>
        /// The page nearest the scroll position becomes the selected one, unless the page shown
        /// is scroll-locked: then the carousel goes back to it.
        /// </summary>
        private void OnScrolled(object sender, ScrolledEventArgs e)
        {
            if (ItemsSource == null || ItemsSource.Count == 0 || Width <= 0)
            {
                return;
            }

            var index = (int)Math.Round(e.ScrollX / Width);
            index = Math.Max(0, Math.Min(ItemsSource.Count - 1, index));
            if (index == SelectedIndex)
            {
                return;
            }

            if (SelectedItem is ICarouselViewModel current && current.IsScrollLocked)
            {
                ScrollToSelected();
                return;
            }

            SelectedItem = ItemsSource[index];
        }
    }
}
