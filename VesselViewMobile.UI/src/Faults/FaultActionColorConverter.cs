/*
 * Converts a critical flag into the action colour: the value's string is parsed with
 * bool.TryParse, so "True" or "true" gives red and anything else, even unparsable text, gives
 * orange; one-way only.
 */
namespace VesselViewMobile.UI.Features.Faults
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class FaultActionColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isCritical;
            bool.TryParse(value.ToString(), out isCritical);
            if (isCritical)
            {
                return Color.Red;
            }
            return Color.FromRgb(255, 165, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
