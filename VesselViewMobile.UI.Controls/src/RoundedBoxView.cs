/*
 * Extends BoxView with bindable border thickness and border color, stored only here and not
 * applied by this class.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    public class RoundedBoxView : BoxView
    {
        /// <summary>
        /// Defaults to 0; binds two-way, so a value set on the control flows back to a bound
        /// source.
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness),
                typeof(int),
                typeof(RoundedBoxView),
                0,
                BindingMode.TwoWay);

        /// <summary>
        /// Defaults to white when no color is set, also binding two-way.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor),
                typeof(Color),
                typeof(RoundedBoxView),
                Color.White,
                BindingMode.TwoWay);

        public int BorderThickness
        {
            get { return (int)GetValue(BorderThicknessProperty); }

            set { SetValue(BorderThicknessProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }

            set { SetValue(BorderColorProperty, value); }
        }
    }
}
