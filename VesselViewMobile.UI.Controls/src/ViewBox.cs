using System;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// How a ViewBox fits its content.
    /// </summary>
    public enum ViewBoxScaleMode
    {
        /// <summary>
        /// Scaled by one factor so the whole content fits, keeping its proportions.
        /// </summary>
        Uniform
    }

    /// <summary>
    /// Lays its content out at its natural size and scales it to fit the space it is given, so
    /// text and images grow and shrink together.
    /// </summary>
    public class ViewBox : ContentView
    {
        public static readonly BindableProperty ScaleModeProperty =
            BindableProperty.Create(nameof(ScaleMode), typeof(ViewBoxScaleMode), typeof(ViewBox), ViewBoxScaleMode.Uniform);

        public ViewBoxScaleMode ScaleMode
        {
            get { return (ViewBoxScaleMode)GetValue(ScaleModeProperty); }
            set { SetValue(ScaleModeProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (Content == null)
            {
                return new SizeRequest(Size.Zero);
            }

            var natural = Content.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
            var scale = FitScale(natural, widthConstraint, heightConstraint);
            return new SizeRequest(new Size(natural.Width * scale, natural.Height * scale));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (Content == null || width <= 0 || height <= 0)
            {
                return;
            }

            var natural = Content.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
            // The content keeps its natural size, centred; Scale (about its centre) does the fit.
            Content.Layout(new Rectangle(x + (width - natural.Width) / 2, y + (height - natural.Height) / 2, natural.Width, natural.Height));
            Content.Scale = FitScale(natural, width, height);
        }

        /// <summary>
        /// The largest factor at which the natural size fits both limits; an infinite limit does
        /// not constrain, and content with no size is left at 1.
        /// </summary>
        private static double FitScale(Size natural, double width, double height)
        {
            if (natural.Width <= 0 || natural.Height <= 0)
            {
                return 1;
            }

            var scale = double.PositiveInfinity;
            if (!double.IsInfinity(width))
            {
                scale = Math.Min(scale, width / natural.Width);
            }
            if (!double.IsInfinity(height))
            {
                scale = Math.Min(scale, height / natural.Height);
            }
            return double.IsInfinity(scale) ? 1 : scale;
        }
    }
}
