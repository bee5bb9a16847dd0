/*
 * Maps a bound fault flag to a colour: red when the value reads as true, black otherwise.
 */
using System;
using Plugin.Toasts;
using Xamarin.Forms;


namespace VesselViewMobile.UI.Features.Engine
{
    public class FaultColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Color errorColor = Color.FromRgb(245, 13, 13);
            // Parsing the string form accepts a bool or text such as "True"; null or unparsable
            // input leaves result false, giving black.
            bool.TryParse(value?.ToString(), out bool result);
            if (result == true)
            {
                return errorColor;
            }
            else return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
