/*
 * Turns a moment into true or false for XAML bindings, and the string parameter names the check.
 * The checks are: has a photo path, has nonzero coordinates, has a description, is a particular
 * moment type, or, for "Geo", is any moment at all. An unknown parameter or a failed check returns
 * false, and converting back is not supported.
 */
using GenericDataAccess.Moments;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History.EventDetails
{
    public class MomentToBooleanConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-moment value, or a non-string parameter, throws instead of returning
            // false.
            if (!(value is IMoment))
                throw new ArgumentException("Value is not moment");

            if (!(parameter is string))
                throw new ArgumentException("Bad parameter" + parameter);

            IMoment moment = value as IMoment;
            string stringParam = parameter as string;

            if (stringParam == "HasPhoto")
                if (!string.IsNullOrEmpty(moment.ImagePath))
                    return true;

            if (stringParam == "HasLocation")
                if(moment.Latitude != 0 && moment.Longitude != 0)
                    return true;

            if (stringParam == "HasDesc")
                if (!string.IsNullOrEmpty(moment.Description))
                    return true;

            if (moment is IFishMoment && stringParam == "Fish")
                return true;

            if (moment is IPhotoMoment && stringParam == "Photo")
                return true;

            if (moment is IHazardMoment && stringParam == "Hazard")
                return true;

            if (moment is ISpeedMoment && stringParam == "Speed")
                return true;

            // Always true for "Geo", because the value already passed the IMoment check above.
            if (moment is IMoment && stringParam == "Geo")
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
