// Stand-in for TK.CustomMap's TKCustomMap view and TKTileUrlOptions: the map's bindable state, without the renderer that draws it.
using System.Collections.Generic;
using System.Windows.Input;
using TK.CustomMap.Overlays;
using Xamarin.Forms;

namespace TK.CustomMap
{
    /// <summary>
    /// Tile source settings for the map; the app only passes them through a binding.
    /// </summary>
    public class TKTileUrlOptions
    {
    }

    public class TKCustomMap : View
    {
        /// <summary>
        /// Read-only: the map reports the center of what it shows, which follows MapRegion.
        /// </summary>
        public static readonly BindablePropertyKey MapCenterProperty =
            BindableProperty.CreateReadOnly("MapCenter", typeof(Position), typeof(TKCustomMap), default(Position), BindingMode.OneWayToSource);

        public static readonly BindableProperty MapRegionProperty =
            BindableProperty.Create("MapRegion", typeof(MapSpan), typeof(TKCustomMap), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue is MapSpan region)
                        bindable.SetValue(MapCenterProperty, region.Center);
                });

        public static readonly BindableProperty PinsProperty =
            BindableProperty.Create("Pins", typeof(IEnumerable<TKCustomMapPin>), typeof(TKCustomMap));

        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create("SelectedPin", typeof(TKCustomMapPin), typeof(TKCustomMap), null, BindingMode.TwoWay);

        public static readonly BindableProperty CirclesProperty =
            BindableProperty.Create("Circles", typeof(IEnumerable<TKCircle>), typeof(TKCustomMap));

        public static readonly BindableProperty PolylinesProperty =
            BindableProperty.Create("Polylines", typeof(IEnumerable<TKPolyline>), typeof(TKCustomMap));

        public static readonly BindableProperty PolygonsProperty =
            BindableProperty.Create("Polygons", typeof(IEnumerable<TKPolygon>), typeof(TKCustomMap));

        public static readonly BindableProperty TilesUrlOptionsProperty =
            BindableProperty.Create("TilesUrlOptions", typeof(TKTileUrlOptions), typeof(TKCustomMap));

        /// <summary>
        /// What the renderer offers the view model to drive the map; with no renderer there is none.
        /// </summary>
        public static readonly BindableProperty MapFunctionsProperty =
            BindableProperty.Create("MapFunctions", typeof(object), typeof(TKCustomMap), null, BindingMode.OneWayToSource);

        /// <summary>
        /// No renderer draws this view in the stub, so taps, long presses, pin selections and pin
        /// drags never happen, and none of these commands is ever run, unlike the library, whose
        /// renderer runs them.
        /// </summary>
        public static readonly BindableProperty MapClickedCommandProperty =
            BindableProperty.Create("MapClickedCommand", typeof(ICommand), typeof(TKCustomMap));

        public static readonly BindableProperty MapLongPressCommandProperty =
            BindableProperty.Create("MapLongPressCommand", typeof(ICommand), typeof(TKCustomMap));

        public static readonly BindableProperty PinSelectedCommandProperty =
            BindableProperty.Create("PinSelectedCommand", typeof(ICommand), typeof(TKCustomMap));

        public static readonly BindableProperty PinDragEndCommandProperty =
            BindableProperty.Create("PinDragEndCommand", typeof(ICommand), typeof(TKCustomMap));

        public static readonly BindableProperty IsClusteringEnabledProperty =
            BindableProperty.Create("IsClusteringEnabled", typeof(bool), typeof(TKCustomMap), false);

        public static readonly BindableProperty IsRegionChangeAnimatedProperty =
            BindableProperty.Create("IsRegionChangeAnimated", typeof(bool), typeof(TKCustomMap), false);

        public TKCustomMap(MapSpan region)
        {
            MapRegion = region;
        }

        /// <summary>
        /// Only MapRegion, IsClusteringEnabled and IsRegionChangeAnimated have property wrappers
        /// here, while the library's view also has them for pins, overlays and commands, so in this
        /// stub those are set only through bindings or SetValue.
        /// </summary>
        public MapSpan MapRegion
        {
            get => (MapSpan)GetValue(MapRegionProperty);
            set => SetValue(MapRegionProperty, value);
        }

        public bool IsClusteringEnabled
        {
            get => (bool)GetValue(IsClusteringEnabledProperty);
            set => SetValue(IsClusteringEnabledProperty, value);
        }

        public bool IsRegionChangeAnimated
        {
            get => (bool)GetValue(IsRegionChangeAnimatedProperty);
            set => SetValue(IsRegionChangeAnimatedProperty, value);
        }
    }
}
