using System;
using System.Globalization;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Converters
{
    /// <summary>
    /// Visible (true) when the state equals the parameter. The parameter is a resource key
    /// ("Active", "Expires") and the view models give the key's text in the user's language, so
    /// both the key and its text match.
    /// </summary>
    public class StateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var state = value as string;
            var key = parameter as string;
            if (string.IsNullOrEmpty(state) || string.IsNullOrEmpty(key))
            {
                return false;
            }

            return string.Equals(state, key, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(state, AppResources.ResourceManager.GetString(key, AppResources.Culture), StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
