using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// A Label with the font and text-effect values the platform renderer applies.
    /// </summary>
    public class ExtendedLabel : Label
    {
        /// <summary>
        /// -1 means no line limit; any other value limits the lines and shrinks the text to fit.
        /// </summary>
        public static readonly BindableProperty ResizeTextMaxLinesProperty =
            BindableProperty.Create(nameof(ResizeTextMaxLines), typeof(int), typeof(ExtendedLabel), -1);

        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(nameof(FontName), typeof(string), typeof(ExtendedLabel), null);

        public static readonly BindableProperty FriendlyFontNameProperty =
            BindableProperty.Create(nameof(FriendlyFontName), typeof(string), typeof(ExtendedLabel), null);

        public static readonly BindableProperty FontNameAndroidProperty =
            BindableProperty.Create(nameof(FontNameAndroid), typeof(string), typeof(ExtendedLabel), null);

        public static readonly BindableProperty IsUnderlineProperty =
            BindableProperty.Create(nameof(IsUnderline), typeof(bool), typeof(ExtendedLabel), false);

        public static readonly BindableProperty IsStrikeThroughProperty =
            BindableProperty.Create(nameof(IsStrikeThrough), typeof(bool), typeof(ExtendedLabel), false);

        public static readonly BindableProperty SkewValueProperty =
            BindableProperty.Create(nameof(SkewValue), typeof(float), typeof(ExtendedLabel), 0f);

        public static readonly BindableProperty IsSelectableProperty =
            BindableProperty.Create(nameof(IsSelectable), typeof(bool), typeof(ExtendedLabel), false);

        public int ResizeTextMaxLines
        {
            get { return (int)GetValue(ResizeTextMaxLinesProperty); }
            set { SetValue(ResizeTextMaxLinesProperty, value); }
        }

        /// <summary>
        /// A font file name; the renderer adds ".ttf" when the name has no three-letter extension.
        /// </summary>
        public string FontName
        {
            get { return (string)GetValue(FontNameProperty); }
            set { SetValue(FontNameProperty, value); }
        }

        /// <summary>
        /// The font's family name, as styles name it ("Handset Condensed").
        /// </summary>
        public string FriendlyFontName
        {
            get { return (string)GetValue(FriendlyFontNameProperty); }
            set { SetValue(FriendlyFontNameProperty, value); }
        }

        /// <summary>
        /// Used as given on Android when FontName is empty.
        /// </summary>
        public string FontNameAndroid
        {
            get { return (string)GetValue(FontNameAndroidProperty); }
            set { SetValue(FontNameAndroidProperty, value); }
        }

        public bool IsUnderline
        {
            get { return (bool)GetValue(IsUnderlineProperty); }
            set { SetValue(IsUnderlineProperty, value); }
        }

        public bool IsStrikeThrough
        {
            get { return (bool)GetValue(IsStrikeThroughProperty); }
            set { SetValue(IsStrikeThroughProperty, value); }
        }

        /// <summary>
        /// Horizontal skew of the glyphs; 0 draws them upright.
        /// </summary>
        public float SkewValue
        {
            get { return (float)GetValue(SkewValueProperty); }
            set { SetValue(SkewValueProperty, value); }
        }

        /// <summary>
        /// Read once when the renderer attaches, so set it before the label is shown.
        /// </summary>
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }
    }
}
