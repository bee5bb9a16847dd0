/*
 * Binding converter that parses the bound value as an int. It returns a fixed string literal when
 * the result is zero and null otherwise. ConvertBack is not supported.
 */
using System;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Maintenance
{
    public class MaintenanceColorMappingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // When TryParse fails it leaves 0, so non-numeric text such as "abc" also returns the
            // literal.
            int.TryParse(value.ToString(), out int convertedValue);

            if (convertedValue == 0)
                return "2D2C2C=FFD10000";

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
