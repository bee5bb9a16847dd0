/*
 * Renders the custom label on Android, applying its font, size, underline, strike-through and skew
 * to the native TextView each time the element is set or one of its properties changes. When the
 * element allows selection, the text is made selectable with a custom action-mode callback. When a
 * maximum line count is set, a layout-change handler binary-searches for a text size that fits the
 * view's current width and height. Font files are looked up in the app's assets, then on the file
 * system, then fall back to the default typeface.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Rect = Android.Graphics.Rect;

namespace VesselViewMobile.Droid.Controls
{
    /// <summary>
    /// ExtendedLabel renderer.
    /// </summary>
    public class ExtendedLabelRender : LabelRenderer
    {
        /// <summary>
        /// Sample of upper and lower case letters whose measured bounds give the line height used
        /// to test whether a size fits vertically.
        /// </summary>
        private const string TextMeasure = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        /// <summary>
        /// The size search stops once the lower and upper bounds are within half a pixel of each
        /// other.
        /// </summary>
        private const float Threshold = .5f;

        /// <summary>
        /// Size of the view at the last fitting, so a layout pass that changes neither width nor
        /// height skips the search.
        /// </summary>
        private int lastHeight;
        private int lastWidth;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedLabelRender"/> class.
        /// </summary>
        public ExtendedLabelRender()
        {
        }

        static float ConvertSpToPixels(float sp, Context context)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Px, sp, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Raises the element changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            var view = (ExtendedLabel)Element;
            var control = Control;

            if (view.IsSelectable)
            {
                control.SetTextIsSelectable(true);
                control.DefaultFocusHighlightEnabled = true;
                control.CustomSelectionActionModeCallback = new CustomSelectionActionModeCallback();
            }

            UpdateUI(view, control);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var view = (ExtendedLabel)Element;
            var control = Control;

            // A value of -1 leaves the line count and text size alone; removing the handler before
            // adding it keeps a single subscription however often properties change.
            if (view.ResizeTextMaxLines != -1)
            {
                control.SetMaxLines(view.ResizeTextMaxLines);
                control.LayoutChange -= OnLayoutChanged;
                control.LayoutChange += OnLayoutChanged;
            }

            UpdateUI(view, control);
        }

        void UpdateUI(ExtendedLabel view, TextView control)
        {
            if (!string.IsNullOrEmpty(view.FontName))
            {
                var fontName = view.FontName;
                // Appends .ttf unless a dot sits four characters from the end: "Roboto" has no
                // dot, so -1 differs from 2 and it becomes "Roboto.ttf", while "Roboto.otf" keeps
                // its name.
                if (fontName.LastIndexOf(".", StringComparison.Ordinal) != fontName.Length - 4)
                {
                    fontName = String.Format("{0}.ttf",fontName);
                }

                control.Typeface = TrySetFont(fontName);
            }
            else if (!string.IsNullOrEmpty(view.FontNameAndroid))
            {
                control.Typeface = TrySetFont(view.FontNameAndroid);
            }
            else if (view.Font != Font.Default)
            {
                control.Typeface = view.Font.ToTypeface ();
            }

            if (view.FontSize > 0)
            {
                control.TextSize = (float)view.FontSize;
            }

            if (view.IsUnderline)
            {
                // The flag is OR'd onto the existing paint flags, so flags already set are kept.
                control.PaintFlags = control.PaintFlags | PaintFlags.UnderlineText;
            }
            if (view.IsStrikeThrough)
            {
                control.PaintFlags = control.PaintFlags | PaintFlags.StrikeThruText;
            }
            control.Paint.TextSkewX = view.SkewValue;
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            Control.LayoutChange -= OnLayoutChanged;
        }

        void OnLayoutChanged(object sender, LayoutChangeEventArgs args)
        {
            var view = Control;
            // Before the first measure the view can have zero size, and no text size could fit it.
            if (view.Width <= 0 || view.Height <= 0)
            {
                return;
            }
            if (lastHeight == view.Height && lastWidth == view.Width)
            {
                return;
            }
            var scaledSize = ConvertSpToPixels(view.TextSize, view.Context);
            var min = 1f;
            var max = scaledSize;

            using (var paint = new Paint(view.Paint))
            {
                var r = new Rect();
                // Each pass halves the range between min and the upper bound: for a 20 px start
                // the first try is 10.5, which becomes min if the text fits or the upper bound if
                // not.
                while (scaledSize - min > Threshold)
                {
                    var size = (scaledSize + min) / 2f;
                    paint.TextSize = size;
                    paint.GetTextBounds(TextMeasure, 0, TextMeasure.Length, r);

                    // A size is too big if the text's single-line width reaches the view width or
                    // the sample's height reaches the view height.
                    if (paint.MeasureText(view.Text) >= view.Width || r.Height() >= view.Height)
                    {
                        scaledSize = size; // too big
                    }

                    else
                    {
                        min = size; // too small
                    }
                }
            }
            // min is the largest tried size that fitted, or 1 if none did.
            view.SetTextSize(ComplexUnitType.Px, min);
            this.lastHeight = view.Height;
            this.lastWidth = view.Width;
        }

        /// <summary>
        /// Tries the set font.
        /// </summary>
        /// <returns>The set font.</returns>
        /// <param name="fontName">Font name.</param>
        private Typeface TrySetFont(string fontName)
        {
            try
            {
                return Typeface.CreateFromAsset(Context.Assets, "fonts/"+fontName);
            }
            catch (Exception ex1)
            {
                System.Console.WriteLine("not found in assets. Exception: {0}", ex1);
                try
                {
                    return Typeface.CreateFromFile("fonts/" + fontName);
                }
                catch (Exception ex2)
                {
                    System.Console.WriteLine("not found by file. Exception: {0}", ex2);
                    return Typeface.Default;
                }
            }
        }

        protected override void OnVisibilityChanged(Android.Views.View changedView, [Android.Runtime.GeneratedEnum] ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            // Plain text is written back to the native view only when no formatted text is in use.
            if (this.Element.FormattedText == null)
            {
                this.Control.Text = this.Element.Text;
            }
        }
    }
}
