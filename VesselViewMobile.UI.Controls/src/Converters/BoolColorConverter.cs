/*
 * Only a boxed true gets TrueColor; null or a string such as "True" falls to FalseColor, and
 * ConvertBack throws NotSupportedException, so it suits one-way bindings only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Converters
{
    /// <summary>
    /// Gives TrueColor for true and FalseColor for anything else.
    /// </summary>
    public class BoolColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }

        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
