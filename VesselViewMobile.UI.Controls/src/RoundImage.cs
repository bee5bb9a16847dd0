/*
 * Extends Image with three bindable appearance properties: border color, border width and fill
 * color. This class only stores them and applies none of them to the image itself. Each one binds
 * two-way, so a value set on the control flows back to a bound source.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    public class RoundImage : Image
    {
        /// <summary>
        /// Defaults to white when no color is set.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor),
                typeof(Color),
                typeof(RoundImage),
                Color.White,
                BindingMode.TwoWay);

        /// <summary>
        /// Defaults to -1 rather than 0, so a width that was never set can be told apart from an
        /// explicit zero.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth),
                typeof(int),
                typeof(RoundImage),
                -1,
                BindingMode.TwoWay);

        /// <summary>
        /// Defaults to transparent when no color is set.
        /// </summary>
        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create(nameof(FillColor),
                typeof(Color),
                typeof(RoundImage),
                Color.Transparent,
                BindingMode.TwoWay);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }

            set { SetValue(BorderColorProperty, value); }
        }

        public int BorderWidth
        {
            get { return (int)GetValue(BorderWidthProperty); }

            set { SetValue(BorderWidthProperty, value); }
        }

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }

            set { SetValue(FillColorProperty, value); }
        }
    }
}
