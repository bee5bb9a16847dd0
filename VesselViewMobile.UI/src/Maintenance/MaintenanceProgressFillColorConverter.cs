/*
 * Maps a binding value, read as an integer, to one of three fill colors: up to 10, 11 through 30,
 * and above 30.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Maintenance
{
    public class MaintenanceProgressFillColorConverter :IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color VVOrange = Color.FromRgb(0xF5, 0x0d, 0x0d);
            Color VVYellow = Color.FromRgb(241, 165, 0);
            Color VVGreen = Color.FromRgb(35, 197, 27);

            // Null or non-integer input leaves cellValue at 0, so it lands in the lowest band. For
            // example, "12.5" fails to parse and yields the first color.
            int.TryParse(value?.ToString(),out var cellValue);
            if (cellValue <= 10)
            {
                return VVOrange;
            }
            if (cellValue <= 30)
            {
                return VVYellow;
            }

            return VVGreen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
