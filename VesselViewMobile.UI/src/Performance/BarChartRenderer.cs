/*
 * Draws a bar chart of one selected PerformanceData property, with one column for each item whose
 * value is above zero and the item's Rpm as its label. Redraw rebuilds the whole grid on the UI
 * thread and scales each bar against the largest value. The Data change handler either calls
 * Redraw or, for a single-item replace of the charted property, patches and highlights that one
 * column in place. The selected series, the redraw threshold and the list of drawn items are
 * static, so every instance shares them. The patch path relies on _currentData holding the drawn
 * items in the same order as the grid's children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Specialized;
using VesselViewMobile.Core.Performance.Models;
using VesselViewMobile.Core.Reports.Helpers;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Performance
{
    public class BarChartRenderer : ContentView
    {
        /// <summary>
        /// The default collection object is created once here, so instances that never set Data
        /// share it.
        /// </summary>
        public static readonly BindableProperty DataProperty = BindableProperty.Create(
            "Data",
            typeof (PropertyWatchingObservableCollection<PerformanceData>),
            typeof (BarChartRenderer),
            new PropertyWatchingObservableCollection<PerformanceData> (),
            BindingMode.OneWay,
            propertyChanged: OnDataChanged);

        /// <summary>
        /// Names the PerformanceData property to chart; it goes to Expression.Property, so it must
        /// match a double property of that type exactly.
        /// </summary>
        public static readonly BindableProperty SelectedSeriesProperty = BindableProperty.Create(
            "SelectedSeries",
            typeof (string),
            typeof (BarChartRenderer),
            null,
            BindingMode.OneWay,
            propertyChanged: OnSelectedSeriesChanged);

        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(
            "BarColor",
            typeof (Color),
            typeof (BarChartRenderer),
            Color.Blue,
            BindingMode.OneWay);

        public static readonly BindableProperty ValueLabelColorProperty = BindableProperty.Create(
            "ValueLabelColor",
            typeof (Color),
            typeof (BarChartRenderer),
            Color.LightBlue,
            BindingMode.OneWay);
        
        /// <summary>
        /// Height of the tallest bar; each bar is value / _maxValue * MAX_HEIGHT, e.g. a value of 5
        /// against a maximum of 20 gives 37.5.
        /// </summary>
        public static double MAX_HEIGHT = 150;
        /// <summary>
        /// Static, so changing SelectedSeries on one chart changes the series every chart uses on
        /// its next Redraw.
        /// </summary>
        public static string _selectedChart;

        private Label _noDataLabel;
        /// <summary>
        /// Largest selected value from the last Redraw; zero means nothing was drawn, which forces
        /// a full redraw in the patch path.
        /// </summary>
        internal double _maxValue;
        internal Grid _chartGrid;
        internal Grid _xAxisGrid;
        /// <summary>
        /// How far the maximum may move before a single-item update redraws instead of patching;
        /// set in OnSelectedSeriesChanged.
        /// </summary>
        private static double _threshold = 50d;
        /// <summary>
        /// Items drawn by the last Redraw in column order, so an item's index here is its child
        /// index in _chartGrid.
        /// </summary>
        private static List<PerformanceData> _currentData;

        public PropertyWatchingObservableCollection<PerformanceData> Data 
        { 
            get { return (PropertyWatchingObservableCollection<PerformanceData>)GetValue (DataProperty); }
            set { SetValue (DataProperty, value); }
        }

        public string SelectedSeries
        {
            get { return (string) GetValue (SelectedSeriesProperty); }
            set { SetValue (SelectedSeriesProperty, value); }
        }

        public Color BarColor
        {
            get { return (Color) GetValue (BarColorProperty); }
            set { SetValue (BarColorProperty, value); }
        }

        public Color ValueLabelColor
        {
            get { return (Color) GetValue (ValueLabelColorProperty); }
            set { SetValue (ValueLabelColorProperty, value); }
        }

        public BarChartRenderer()
        {
            // Shared across instances, so only the first chart created applies the GPH default.
            if (_selectedChart == null)
            {
                _selectedChart = BulletinData.GPH.ToString ();
            }

            // When a change is sensed in orientation we want to adjust the layout accordingly
            MessagingCenter.Subscribe<MainNavigationPage,string>(this, "DeviceOrientationChanged", (sender, arg) => 
            {
                SetLayout(arg);
            });
            
            // Redraw queues its work on the main thread, so the first layout happens after the
            // constructor returns.
            Redraw();
        }
        
        private void SetLayout(string arg)
        {
            Redraw();
        }
        
        private static void OnSelectedSeriesChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var chart = bindable as BarChartRenderer;
            // A null new value leaves the previous series and threshold as they were.
            if (chart == null || newValue == null)
            {
                return;
            }

            _selectedChart = newValue == null ? _selectedChart ?? "GPH" : newValue.ToString();
            // A series whose name contains the FL_LPH name gets a threshold of 0.2; every other
            // series uses 15.
            _threshold = _selectedChart.Contains (BulletinData.FL_LPH.ToString()) ? 0.2d : 15d;
            chart.Redraw();
        }

        private static void OnDataChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var items = newValue as PropertyWatchingObservableCollection<PerformanceData>;
            // A handler is attached to every collection assigned and is never detached from the
            // old one, so an earlier collection can still trigger redraws. Collection events can
            // arrive from other threads, so the bars are read and patched on the UI thread.
            items.CollectionChanged +=  (object sender, NotifyCollectionChangedEventArgs args) => Device.BeginInvokeOnMainThread (() =>
            {
                var chart = bindable as BarChartRenderer;                

                if (chart == null)
                {
                    return;
                }
                
                // Adds, removes, resets and multi-item replaces all change the set of columns, so
                // only a single-item replace can be patched in place. An emptied collection
                // redraws too, which shows the no-data message.
                if (args.Action != NotifyCollectionChangedAction.Replace || args.NewItems.Count > 1 || !chart.Data.Any ())
                {
                    chart.Redraw();
                    return;
                }

                //We only listen for the selected chart to change
                var data = args as CollectionItemPropertyChangedEventArgs;
                // A single-item replace that is not a CollectionItemPropertyChangedEventArgs, or
                // that reports a different property, changes nothing on screen.
                if (data == null || data.PropertyName != _selectedChart)
                {
                    return;
                }

                //If max has changed or there was no initial max, redraw
                var max =  ((chart).Data.Max (BuildSelectorExpression<PerformanceData> (_selectedChart).Compile ()));
                // Example with a threshold of 15: an old maximum of 40 and a new one of 50 differ
                // by 10, so the column is patched and the chart keeps its old scale; a new maximum
                // of 60 differs by 20 and redraws.
                if (Math.Abs (max - chart._maxValue) > _threshold || chart._maxValue == 0)
                {
                    chart.Redraw();
                    return;
                }

                //Its not a max change, just update the value
                var newItem = args.NewItems [0] as PerformanceData;
                var propertyValue = BarChartHelper.GetPropertyValue(newItem, _selectedChart);
                    
                Expression<Func<PerformanceData, bool>> predicateByValue = BuildComparerExpression(_selectedChart, propertyValue);
                Expression<Func<PerformanceData, bool>> predicateByRpm = (dp => dp.Rpm == newItem.Rpm);
 
                // Expression.Invoke joins the value and Rpm predicates into one lambda that shares
                // the dp parameter.
                var paramExpr = Expression.Parameter(typeof(PerformanceData), "dp");
                var predicate = Expression.Lambda<Func<PerformanceData, bool>> (Expression.AndAlso(Expression.Invoke(predicateByValue, paramExpr),
                    Expression.Invoke(predicateByRpm, paramExpr)), paramExpr);

                // The match needs both the exact double value and the same Rpm. _currentData holds
                // only items that were above zero at the last Redraw, so an item that had no
                // column is not found and triggers a full redraw.
                var foundItem = _currentData.FirstOrDefault (predicate.Compile ());
                if (foundItem == null)
                {
                    chart.Redraw();
                    return;
                }

                if (chart._chartGrid == null || !chart._chartGrid.Children.Any())
                {
                    return;
                }

                // Redraw adds one StackLayout per _currentData item in order, so this index is
                // also the column's position in _chartGrid.Children.
                int index = _currentData.IndexOf (foundItem);
                if (chart._chartGrid.Children.Count <= index)
                {
                    return;
                }

                var item = chart._chartGrid.Children [index];
                                        
                // Reset all labels and boxes
                foreach (StackLayout layout in chart._chartGrid.Children) {
                    // Each child is a StackLayout built by Redraw, with the value label at 0, the
                    // bar at 1 and the Rpm label at 2.
                    var label = layout.Children [0] as Label;
                    label.TextColor = Color.White;
                    var box = layout.Children [1] as BoxView;
                    box.BackgroundColor = Color.Gray;
                }

                var renderedItem = item as StackLayout;
                if (renderedItem == null || !renderedItem.Children.Any() || chart._maxValue == 0) {
                    return;
                }

                // Bo to the bar
                var valueLabel = renderedItem.Children [0] as Label;
                if (valueLabel != null)
                {
                    valueLabel.Text = BarChartHelper.ConvertToUnitTypeString (propertyValue, _selectedChart);
                    valueLabel.TextColor = Color.Yellow;
                    valueLabel.IsVisible = true;
                }

                var box1 = renderedItem.Children [1] as BoxView;
                // The height uses the maximum from the last full redraw; e.g. a value of 50
                // against a kept maximum of 40 gives 187.5, above MAX_HEIGHT.
                double height = (propertyValue / chart._maxValue) * MAX_HEIGHT;
                box1.HeightRequest = height;
                box1.BackgroundColor = Color.Red;

                var label2 = renderedItem.Children [2] as Label;
                if (label2 != null)
                {
                    label2.IsVisible = true;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // iOS gets its own negative left margin for the Rpm label here; Redraw
                        // sets one only on Android.
                        label2.Margin = new Thickness (-32, 0, 0, 0);
                    }
                }                
            });
            // The handler above reacts only to later changes, so the newly assigned collection is
            // drawn once right away.
            var chart = bindable as BarChartRenderer;
            chart.Redraw ();
        }

        // This selects the performance item of the data item. For example we may be charting RPMs, but this can
        // plot GPH vs RPM
        private static Expression<Func<TSource, double>> BuildSelectorExpression<TSource>(string propertyName)
        {
            // The parameter is always PerformanceData, so the lambda builds only when TSource is
            // PerformanceData and the named property is a double; Expression.Property throws if no
            // such property exists.
            var parameterExpression = Expression.Parameter(typeof(PerformanceData), "dp");
            var predicate = Expression.Lambda<Func<TSource, double>>(Expression.Property(parameterExpression, propertyName), parameterExpression);
            return predicate;
        }

        // Creates a predicate expression to find the occurance of a specific performance data item
        private static Expression<Func<PerformanceData, bool>> BuildComparerExpression (string propertyName, double value, string comparer = "")
        {
            var parameterExpression = Expression.Parameter (typeof(PerformanceData), "dp");
            var property = Expression.Property (parameterExpression, propertyName);
            BinaryExpression predicateBody = null;
            // An empty comparer builds an exact equality test and ">" a strictly-greater test; any
            // other comparer leaves the body null, which Expression.Lambda rejects.
            if (comparer == "")
            {
                predicateBody = Expression.Equal (property, Expression.Constant (value));
            }

            if (comparer == ">")
            {
                predicateBody = Expression.GreaterThan(property, Expression.Constant(value));
            }

            return Expression.Lambda<Func<PerformanceData, bool>> (predicateBody, parameterExpression);             
        }
        
        internal void Redraw ()
        {
            Device.BeginInvokeOnMainThread (() => {
                // An empty collection has no maximum.
                _maxValue = Data.Count > 0 ? Data.ToList ().Max (BuildSelectorExpression<PerformanceData> (_selectedChart).Compile ()) : 0;

                // A maximum of zero covers an empty collection and one where no value is above
                // zero; both show the no-data message with the series' unit instead of a chart.
                if (_maxValue == 0) {
                    _noDataLabel = new Label {
                        Text = string.Format (AppResources.NoPerformanceDataForSeries + ": {0}", BarChartHelper.GetCurrentUOM (_selectedChart)),
                        HorizontalTextAlignment = TextAlignment.Center,
                        WidthRequest = 20,
                        FontSize = 20,
                        Margin = new Thickness(0, 35, 0, 0),
                        TextColor = Color.Red
                    };
                    var noDataLayout = new StackLayout ();
                    noDataLayout.Children.Add (_noDataLabel);

                    // Set the content of the ContentView to the StackLayout.
                    this.Content = noDataLayout;
                    return;
                }
                
                            
                // Bars are drawn only for values above zero. When the maximum is negative, none
                // qualify and the method returns, so the previous content stays on screen.
                Expression<Func<PerformanceData, bool>> predicate = BuildComparerExpression (_selectedChart, 0, ">");
                if (Data.Any (predicate.Compile())) {
                    _currentData = new List<PerformanceData> (Data.Where (predicate.Compile ()).ToList ());
                } else {
                    return;
                }
                
                _chartGrid = new Grid ();
                _xAxisGrid = new Grid ();
                // Each drawn item gets an equal Star-width column in the chart grid.
                foreach (var point in _currentData) {
                    _chartGrid.ColumnDefinitions.Add (new ColumnDefinition { 
                                Width = GridLength.Star
                            });                    
                    _xAxisGrid.ColumnDefinitions.Add (new ColumnDefinition { 
                                Width = GridLength.Auto
                            });
                }

                // More than nine bars switch both labels to smaller fonts.
                int count = _currentData.Count;
                _chartGrid.ColumnSpacing = 1;
                _chartGrid.Margin = new Thickness (5, 0, 0, 0);

                int x = 0;
                int y = 0;
                foreach (var item in _currentData) {

                    string valueString = "";
                    double height = 0;
                    var value = BarChartHelper.GetPropertyValue(item, _selectedChart);
                    height = value / _maxValue * MAX_HEIGHT;
                    valueString = BarChartHelper.ConvertToUnitTypeString(value, _selectedChart);
                    
                    // The value label is rotated -90 degrees inside a 62 by 62 box, so its text
                    // runs vertically above the bar.
                    var valueLabel = new Label { Text = valueString, Rotation = -90, HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center, WidthRequest = 62, HeightRequest = 62, MinimumWidthRequest = 62, MinimumHeightRequest = 62,
                        TextColor = Color.White, IsVisible = (value > 0),
                        LineBreakMode = LineBreakMode.NoWrap, MaxLines = 1,
                        FontSize = count > 9 ? 10.4 : 12
                    };
                    var box = new BoxView { 
                        HeightRequest = height, 
                        BackgroundColor = Color.Gray, 
                        WidthRequest = 15, 
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    // The Rpm label is formatted with no decimals and tilted -45 degrees under the
                    // bar.
                    var label = new Label { 
                        Text = item.Rpm.ToString ("F0"), 
                        Rotation = -45,
                        MaxLines = 1, 
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center, 
                        HorizontalOptions = LayoutOptions.Center, 
                        VerticalOptions = LayoutOptions.Center,
                        AnchorX = 1,
                        WidthRequest = 32 ,
                        FontSize = count > 9 ? 9 : 11.5,
                        TextColor = Color.White
                    };
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        label.Margin = new Thickness(-22, 0, 0, 0);
                    }
                    label.IsVisible = (height > 0);
                    var temp = new StackLayout {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        Spacing = 0
                    };
                    // OnDataChanged indexes into this child order when it patches a column.
                    temp.Children.Add (valueLabel);
                    temp.Children.Add (box);
                    temp.Children.Add (label);
                    
                    // Column x matches the item's index in _currentData.
                    _chartGrid.Children.Add (temp, x, 0);
                    x++;
                    y++;
                }

                StackLayout stackLayout = new StackLayout ();
                stackLayout.Children.Add (_chartGrid);
                                
                // Landscape uses a bottom margin of 45 instead of 10; the orientation subscription
                // calls Redraw, so this is applied again after each orientation change.
                stackLayout.Margin = new Thickness (10, 2, 10, MainNavigationPage.OrientationState == "LandscapeState" ? 45 : 10);
                // Set the content of the ContentView to the StackLayout.
                Content = stackLayout;
            });
        }
    }
}
