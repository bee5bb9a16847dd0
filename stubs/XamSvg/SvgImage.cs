// Stand-in for XamSvg.XamForms' SvgImage: a view that names the SVG art it shows and how; drawing it is the platform renderer's work.
using System;
using Xamarin.Forms;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;

namespace XamSvg.XamForms
{
    public class SvgImage : View
    {
        static int lastImageIndex;

        Size innerSize;
        EventHandler clicked;

        /// <summary>
        /// The art, e.g. "res:images.EngineTab" for an SVG embedded in Config.ResourceAssembly.
        /// </summary>
        public static readonly BindableProperty SvgProperty =
            BindableProperty.Create(nameof(Svg), typeof(string), typeof(SvgImage));

        /// <summary>
        /// Colours swapped when drawn, "AARRGGBB=AARRGGBB;...".
        /// </summary>
        public static readonly BindableProperty ColorMappingProperty =
            BindableProperty.Create(nameof(ColorMapping), typeof(string), typeof(SvgImage));

        /// <summary>
        /// The colour mapping used while the image is selected or pressed.
        /// </summary>
        public static readonly BindableProperty ColorMappingSelectedProperty =
            BindableProperty.Create(nameof(ColorMappingSelected), typeof(string), typeof(SvgImage));

        public static readonly BindableProperty FillModeProperty =
            BindableProperty.Create(nameof(FillMode), typeof(SvgFillMode), typeof(SvgImage), SvgFillMode.meet, propertyChanged: (b, o, n) => ((SvgImage)b).InvalidateMeasure());

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SvgImage), false);

        public static readonly BindableProperty IsHighlightEnabledProperty =
            BindableProperty.Create(nameof(IsHighlightEnabled), typeof(bool), typeof(SvgImage), true);

        public static readonly BindableProperty IsSelectionEnabledProperty =
            BindableProperty.Create(nameof(IsSelectionEnabled), typeof(bool), typeof(SvgImage), true);

        public static readonly BindableProperty ViewportTransformProperty =
            BindableProperty.Create(nameof(ViewportTransform), typeof(IMatrix), typeof(SvgImage));

        public static readonly BindableProperty IsLoadAsyncProperty =
            BindableProperty.Create(nameof(IsLoadAsync), typeof(bool), typeof(SvgImage), true);

        static readonly BindablePropertyKey HasClickEventPropertyKey =
            BindableProperty.CreateReadOnly(nameof(HasClickEvent), typeof(bool), typeof(SvgImage), false);

        /// <summary>
        /// True while Clicked has subscribers; the renderer wires taps only then.
        /// </summary>
        public static readonly BindableProperty HasClickEventProperty = HasClickEventPropertyKey.BindableProperty;

        static readonly BindablePropertyKey VisibleSizePropertyKey =
            BindableProperty.CreateReadOnly(nameof(VisibleSize), typeof(Size), typeof(SvgImage), Size.Zero);

        /// <summary>
        /// The size the image was last given on screen.
        /// </summary>
        public static readonly BindableProperty VisibleSizeProperty = VisibleSizePropertyKey.BindableProperty;

        /// <summary>
        /// Tells images apart in trace output.
        /// </summary>
        public int ImageIndex { get; } = System.Threading.Interlocked.Increment(ref lastImageIndex);

        public string Svg
        {
            get => (string)GetValue(SvgProperty);
            set => SetValue(SvgProperty, value);
        }

        public string ColorMapping
        {
            get => (string)GetValue(ColorMappingProperty);
            set => SetValue(ColorMappingProperty, value);
        }

        public string ColorMappingSelected
        {
            get => (string)GetValue(ColorMappingSelectedProperty);
            set => SetValue(ColorMappingSelectedProperty, value);
        }

        public SvgFillMode FillMode
        {
            get => (SvgFillMode)GetValue(FillModeProperty);
            set => SetValue(FillModeProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public bool IsHighlightEnabled
        {
            get => (bool)GetValue(IsHighlightEnabledProperty);
            set => SetValue(IsHighlightEnabledProperty, value);
        }

        public bool IsSelectionEnabled
        {
            get => (bool)GetValue(IsSelectionEnabledProperty);
            set => SetValue(IsSelectionEnabledProperty, value);
        }

        public IMatrix ViewportTransform
        {
            get => (IMatrix)GetValue(ViewportTransformProperty);
            set => SetValue(ViewportTransformProperty, value);
        }

        public bool IsLoadAsync
        {
            get => (bool)GetValue(IsLoadAsyncProperty);
            set => SetValue(IsLoadAsyncProperty, value);
        }

        public bool HasClickEvent => (bool)GetValue(HasClickEventProperty);

        public Size VisibleSize => (Size)GetValue(VisibleSizeProperty);

        public event EventHandler Clicked
        {
            add
            {
                clicked += value;
                SetValue(HasClickEventPropertyKey, clicked != null);
            }
            remove
            {
                clicked -= value;
                SetValue(HasClickEventPropertyKey, clicked != null);
            }
        }

        /// <summary>
        /// Called by the renderer when the image is tapped.
        /// </summary>
        public void FireClicked() => clicked?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The art's own size, measured by the renderer; layout sizes the image from it.
        /// </summary>
        public void SetInnerSize(Size size) => innerSize = size;

        public void InvalidateSize() => InvalidateMeasure();

        /// <summary>
        /// The art's own size fitted into the constraints (an infinite side does not constrain);
        /// in fill mode it stretches to any finite constraint.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            double width = innerSize.Width, height = innerSize.Height;
            double fitWidth = double.IsInfinity(widthConstraint) ? 0 : widthConstraint;
            double fitHeight = double.IsInfinity(heightConstraint) ? 0 : heightConstraint;
            // Slice would overflow the box, so measuring fits it like meet.
            DimensionExtensions.Scale(ref width, ref height, fitWidth, fitHeight, FillMode == SvgFillMode.fill ? SvgFillMode.fill : SvgFillMode.meet);
            return new SizeRequest(new Size(width, height));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            SetValue(VisibleSizePropertyKey, new Size(width, height));
        }
    }
}
