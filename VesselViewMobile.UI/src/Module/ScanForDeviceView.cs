/*
 * Builds a screen listing nearby Bluetooth devices: a header with a centered title, a busy spinner
 * and thin maroon rules, above a pull-to-refresh list. Every live part is bound by property name,
 * so the binding context must supply IsScanning, Devices, SelectedItem, PullCommand and
 * IsRefreshing, as ScanForDeviceViewModel does. Tapping a row writes back through the two-way
 * SelectedItem binding, and pulling the list runs the bound command.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Module
{
    public class ScanForDeviceView : ContentView
    {

        public ScanForDeviceView()
        {
            // Row 0 sizes to the header; row 1 gives the device list all remaining height.
            var mainSV = new Grid { RowSpacing = 0 };
            mainSV.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
            };

            // Header rows are top rule, content and bottom rule; the two equal star columns keep
            // the auto-width title centered, with the spinner in the right one.
            var bottomGrid = new Grid();
            bottomGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = GridLength.Auto }
            };
            bottomGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            // Arguments are left, right, top, bottom, so 0, 3, 0, 1 spans all three columns in row
            // 0.
            bottomGrid.Children.Add(new BoxView
            {
                BackgroundColor = Color.Maroon,
                HeightRequest = 0.5,
                VerticalOptions = LayoutOptions.Start
            }, 0, 3, 0, 1);
            // This overload takes column then row, so 1, 1 is the centered middle cell.
            bottomGrid.Children.Add(new ExtendedLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                Text = Globalization.Resx.AppResources.ScanForDevices.ToUpper(),
                FontSize = 25,
                ResizeTextMaxLines = 1
            }, 1, 1);

            var indicator = new ActivityIndicator
            {
                IsVisible = true,
                Color = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsScanning");
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                indicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
            }
            bottomGrid.Children.Add(indicator, 2, 1);

            // Same span as the top rule but in row 2, closing the header at its bottom edge.
            bottomGrid.Children.Add(new BoxView
            {
                BackgroundColor = Color.Maroon,
                HeightRequest = 0.5,
                VerticalOptions = LayoutOptions.Start
            }, 0, 3, 2, 3);

            // RecycleElement reuses cells while scrolling, so each cell must take all its content
            // from bindings; HasUnevenRows lets rows size to the two stacked labels.
            var devList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var viewCell = new ViewCell();

                    var sl = new StackLayout();

                    var lblDevName = new ExtendedLabel
                    {
                        FontSize = 30,
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Style = Application.Current.Resources["HandsetFontStyle"] as Style
                    };
                    // The view model fills in ProfileBoatName before a device is listed, so this
                    // shows a profile or fallback name rather than only the advertised one.
                    lblDevName.SetBinding(Label.TextProperty, "ProfileBoatName");

                    sl.Padding = new Thickness(10, 0, 0, 0);

                    var lblAddress = new ExtendedLabel
                    {
                        FontSize = 14,
                        TextColor = Color.Gray,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Style = Application.Current.Resources["HandsetFontStyle"] as Style
                    };
                    lblAddress.SetBinding(Label.TextProperty, "Address");

                    sl.Children.Add(lblDevName);
                    sl.Children.Add(lblAddress);

                    viewCell.View = sl;
                    return viewCell;
                })
            };

            devList.SetBinding(ListView.ItemsSourceProperty, "Devices");
            // TwoWay sends the tapped row into the view model, which reacts to the selection and
            // clears it again.
            devList.SetBinding(ListView.SelectedItemProperty, "SelectedItem", mode: BindingMode.TwoWay);
            // Pulling down runs PullCommand; IsRefreshing drives the pull spinner and hides it
            // once set back to false.
            devList.SetBinding(ListView.RefreshCommandProperty, "PullCommand");
            devList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");

            mainSV.Children.Add(bottomGrid, 0, 0);
            mainSV.Children.Add(devList, 0, 1);
            Content = mainSV;
        }
    }
}
