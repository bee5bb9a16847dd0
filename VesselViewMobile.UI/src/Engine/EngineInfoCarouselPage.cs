using System;
using System.Linq;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

using GenericDataAccess;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Extensions;
using VesselViewMobile.UI.Features.WhatsNew;

namespace VesselViewMobile.UI.Features.Engine
{
    /// <summary>
    /// This is the page that contains the carousel of sensor data
    /// </summary>
    public class EngineInfoCarouselPage : ContentPage
    {
        private Grid _baseGrid = null;
        private CarouselLayout _carousel = null;
        private Grid _header = null;
        private StackLayout _dots = null;
        private EngineInfoCarouselViewModel _vm;
        private string _popupSeen;

        #region Construction

        /// <summary>
        /// Constructs the new instance of the <see cref="EngineInfoCarouselPage"/>
        /// class
        /// </summary>
        public EngineInfoCarouselPage()
        {
            BackgroundColor = Color.Black;

            // The view model is created before BuildUi so the bindings set there resolve against
            // it; the view model constructor already fills Pages and CurrentPage.
            _vm = new EngineInfoCarouselViewModel(this);
            BindingContext = _vm;

            // Enable SafeArea layouts on iOS
            On<iOS>().SetUseSafeArea(true);

            BuildUi();

            // A null result means the what's new popup has never been shown; OnAppearing treats
            // any non-null value as seen.
            _popupSeen = DependencyService.Get<IRepositoryHelper>().GetProperty("WHATSNEW_POPUP_MoreSensors");
        }

        /// <summary>
        /// Rebuilds the carousel and indicators
        /// </summary>
        /// <remarks>
        /// Used when a packe is removed or added
        /// </remarks>
        public void RebuildCarousel()
        {
            // The old carousel and dots are detached and dropped so fresh controls bind to the
            // changed Pages collection instead of patching the existing ones.
            _baseGrid.Children.Remove(_carousel);
            _baseGrid.Children.Remove(_dots);
            _carousel = null;
            _dots = null;

            // Destroy any unused memory
            GC.Collect();

            BuildCarousel();
            BuildIndicatorDots();

            // Row 1 is the star-sized carousel row and row 2 the auto-sized dots row, matching the
            // positions used in BuildUi.
            _baseGrid.AddChild(_carousel, 1, 0);
            _baseGrid.AddChild(_dots, 2, 0);
        }
        #endregion

        /// <summary>
        /// Builds the UI for the page
        /// </summary>
        /// <remarks>
        /// To make the logic easier to track within this monster, lets make the
        /// structure of build UI go back to the original design of a safe area
        /// on the top and bottom as well and floating mask to the left and right.
        /// </remarks>
        #region UI Builders

        private void BuildUi()
        {
            // The base grid must exist before the header, carousel and dots are added to it.
            BuildUiGrid();

            BuildHeader();

            BuildCarousel();

            BuildIndicatorDots();

            // Add all the built views to the main base grid
            _baseGrid.AddChild(_header, 0, 0);
            _baseGrid.AddChild(_carousel, 1, 0);
            _baseGrid.AddChild(_dots, 2, 0);

            //Then the grid becomes main content for page
            Content = _baseGrid;
        }

        /// <summary>
        /// Builds the base grid, marking the three layers of the UI. A 
        /// header and footer are needed on phones to contain the avatar and
        /// menu buttons. For tablets the carousel will occupy the full screen
        /// and the header and footer will contain the buttons; meaning this
        /// main base grid will still work for tablets.
        /// </summary>
        private void BuildUiGrid()
        {
            // Three rows: header (auto), carousel (takes all remaining height) and indicator dots
            // (auto), in a single full-width column.
            _baseGrid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                }
            };
        }

        /// <summary>
        /// Builds the header
        /// </summary>
        /// <remarks>
        /// Builds the header UI. Because it is really just the name
        /// of the engine and the attached current sensor pages this function
        /// will need to soon be dynamic with a carousel bound header and also
        /// update contents. For right now it builds the static display.
        ///
        /// The content is facially vertically and whatever the UI that contains it
        /// uses will use the content vertically as well. So things like the green
        /// dot and the crafted title of the page will need to be stacked and
        /// horizontally aligned with the 'edit' icon to the right.
        /// </remarks>
        private void BuildHeader()
        {
            // The two 45-unit side columns keep the title centred even when only the right-hand
            // edit button is visible.
            _header = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = GridLength.Auto},    // The border
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},   // Label with buttons
                    new RowDefinition{Height = GridLength.Auto}     // The border
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{Width = new GridLength(45, GridUnitType.Absolute)},  // TapGestureGrid
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},  // Title label
                    new ColumnDefinition{Width = new GridLength(45, GridUnitType.Absolute)},  // TapGestureGrid
                },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // A border line at the top an bottom to separate white page from others
            _header.AddChild(new BoxView()
            {
                BackgroundColor = Color.Maroon,
                HeightRequest = .5,
                VerticalOptions = LayoutOptions.Start
            }, 0, 0, 1, 3);

            ExtendedLabel lableTitle = new ExtendedLabel()
            {
                FontSize = 32,
                Margin = new Thickness(5, -3),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                BackgroundColor = Color.Black,
                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                ResizeTextMaxLines = 1
            };
            // Title is set by the view model from the current page, so the header text follows
            // carousel swipes.
            lableTitle.SetBinding(Label.TextProperty, "Title");

            // The grid that acts as button for the pencil / edit page button
            TapGestureGrid editGrid = new TapGestureGrid()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The command only navigates when the current page is a sensor page; on other pages it
            // does nothing.
            editGrid.SetBinding(TapGestureGrid.CommandProperty, "AddSensorDataCommand");

            // Create the image of the pencil / edit page button with styling
            Image svgImage = new Image()
            {
                Source = "EditPageIcon.png",
                HeightRequest = 35,
                WidthRequest = 35,
                Margin = new Thickness(5, -2),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = true
            };

            // Add the image to the edit grid and bind to to the View model you edit boolean for visibility
            editGrid.Children.Add(svgImage);
            // EditVisible is true only on sensor pages, hiding the edit button on the add and
            // detail pages.
            editGrid.SetBinding(IsVisibleProperty, "EditVisible");

            // Title in the middle column, edit button in the right column, both in the middle row
            // between the two borders.
            _header.Children.Add(lableTitle, 1, 1);
            _header.Children.Add(editGrid, 2, 1);// HEADER BUTTONS

            // A border line at the top an bottom to separate white page from others
            _header.AddChild(new BoxView()
            {
                BackgroundColor = Color.Maroon,
                HeightRequest = .5,
                VerticalOptions = LayoutOptions.End
            }, 2, 0, 1, 3);
        }

        /// <summary>
        /// Builds the main carousel that holds all the sensor pages
        /// </summary>
        private void BuildCarousel()
        {
            // Each item in Pages is rendered through DynamicTemplateLayout.
            _carousel = new CarouselLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(DynamicTemplateLayout))
            };
            _carousel.SetBinding(CarouselLayout.ItemsSourceProperty, "Pages");
            // Two-way so swiping updates CurrentPage and programmatic CurrentPage changes scroll
            // the carousel.
            _carousel.SetBinding(CarouselLayout.SelectedItemProperty, "CurrentPage", mode: BindingMode.TwoWay);
        }

        /// <summary>
        /// Builds the indicator dots of the current view that is displaying
        /// </summary>
        /// <returns>The indicator dots StackLayout</returns>
        /// <remarks>
        /// This is really just the holder for two items. A label that really
        /// displays nothing. But the height of the label. And also the Horizontal
        /// carousel that holds the buttons themselves. The label allows vertical
        /// center like other functions and also a bottom padding to allow the dots
        /// to seemingly float above the bottom safe area of the iPhone.
        /// </remarks>
        private void BuildIndicatorDots()
        {
            // Rebuilt together with the carousel in RebuildCarousel, so both stay bound to the
            // same Pages instance.
            _dots = new StackLayout
            {
                Children =
                {
                    CreatePagerIndicators()
                }
            };
        }

        /// <summary>
        /// Creates the page indicators
        /// </summary>
        /// <returns>The pager indicators</returns>
        private View CreatePagerIndicators()
        {
            PagerIndicatorDots dots = new PagerIndicatorDots()
            {
                DotSize = 10,
                DotColor = Color.Maroon
            };

            // Same Pages and CurrentPage as the carousel, giving one dot per page with the
            // selected one highlighted.
            dots.SetBinding(PagerIndicatorDots.ItemsSourceProperty, "Pages");
            dots.SetBinding(PagerIndicatorDots.SelectedItemProperty, "CurrentPage");
            return dots;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Lifecycle method called when the page disappears
        /// </summary>
        protected override void OnDisappearing()
        {
            // When the page that was pushed on top is the sensor selection or active faults view,
            // this page is still in use and cleanup is skipped so it keeps its pages and message
            // subscriptions.
            var current = Navigation.NavigationStack.LastOrDefault() as ContentPage;
            if(current != null)
            {
                if(current.Content is EngineDataSelectionView || current.Content is Faults.ActiveFaultsListView)
                {
                    return;
                }
            }

            // Other exits clear Pages and drop the message subscriptions; the page does not
            // rebuild them when it reappears.
            _vm?.CleanUp();
        }

        /// <summary>
        /// Lifecycle method when the page appears
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            MetricsManager.TrackEvent(eEventCategory.Page, "Main Engine Page");

            // Show the what's new popup once
            if (_popupSeen == null)
            {
                // Marked seen in memory before the delay so a quick second OnAppearing cannot push
                // a second popup; this field is not written back to the stored property here.
                _popupSeen = "true";
                // The short delay lets the page finish appearing before the popup is pushed over
                // it.
                await Task.Delay(400);
                var detailPopup = new NewEngineDetailsModalPage();
                await PopupNavigation.Instance.PushAsync(detailPopup, true);
            }
        }

        #endregion
    }
}
