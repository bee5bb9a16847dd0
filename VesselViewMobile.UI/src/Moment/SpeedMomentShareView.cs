/*
 * Builds a card for one moment from the moment itself and the user's speed unit setting, either
 * read-only or with an editable description. The whole layout is made in the constructor.
 * Description reads the editor's live text, so a caller gets the user's edits whenever it asks.
 */
using System.Globalization;
using GenericDataAccess.Moments;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Moment
{
    /// <summary>
    /// A saved speed moment: peak speed in the user's unit, RPM at the peak, time and description.
    /// When editable, the description is an editor whose text Description returns.
    /// </summary>
    public class SpeedMomentShareView : ContentView
    {
        private readonly Editor _descriptionEditor;

        public string Description => _descriptionEditor.Text;

        public SpeedMomentShareView(IMoment moment, bool isEditable)
        {
            // A moment that is not a speed moment gives null here. The speed line then shows only
            // the unit and the RPM line is left out, while the time and description still show.
            var speedMoment = moment as ISpeedMoment;
            var speedUnit = DependencyService.Get<IUserSettings>().SpeedUnitsSelection;
            string unitText;
            // Knots uses the localized abbreviation, KPH a fixed label, and every other unit shows
            // "MPH".
            switch (speedUnit)
            {
                case SpeedUnits.Knots:
                    unitText = AppResources.KnotsAbbreviation;
                    break;
                case SpeedUnits.KPH:
                    unitText = "KPH";
                    break;
                default:
                    unitText = "MPH";
                    break;
            }

            var layout = new StackLayout { Padding = new Thickness(10) };
            layout.Children.Add(new Label { Text = AppResources.PeakSpeed, TextColor = Color.Gray });
            // The unit is passed by its enum name, for example "Knots".
            layout.Children.Add(new Label { Text = $"{speedMoment?.GetFormattedSpeed(speedUnit.ToString())} {unitText}", TextColor = Color.White, FontSize = 40 });

            // An empty or zero RPM means none was recorded at the peak.
            var rpm = speedMoment?.RPMAtPeakSpeed;
            if (!string.IsNullOrEmpty(rpm) && rpm != "0")
            {
                layout.Children.Add(new Label { Text = $"{rpm} {AppResources.RPM}", TextColor = Color.White, FontSize = 25 });
            }

            var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            // "f" gives the long date with the short time, in the app's current culture.
            layout.Children.Add(new Label { Text = moment.TimeStampLocal.ToString("f", DateTimeFormatInfo.GetInstance(culture)), TextColor = Color.Gray });

            // When not editable the editor is disabled but still holds the description, so
            // Description still returns it.
            _descriptionEditor = new Editor { Text = moment.Description, TextColor = Color.White, IsEnabled = isEditable, HeightRequest = 100 };
            layout.Children.Add(_descriptionEditor);

            Content = layout;
        }
    }
}
