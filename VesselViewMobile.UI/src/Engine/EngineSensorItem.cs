/*
 * Describes one sensor row in the engine data selection list: the sensor, its label, unit, icon,
 * and whether it is checked and tappable. The short constructor derives label, unit and icon from
 * the sensor and the user's unit settings, while the long one takes them as given. Only Enabled
 * raises change notifications, so the list reflects Enabled changes made by the selection view
 * model but not later changes to the other properties.
 */
using System;
using VesselViewMobile.Core.Engine.Enums;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Engine
{
    public class EngineSensorItem : BaseViewModel, IDraggable
    {
        public string Text { get; set; }
        public string Uom { get; set; }
        public ImageSource Icon { get; set; }
        public OptionalSensors Sensor { get; set; }
        /// <summary>
        /// Raises no change notification; the selection view model moves the item in Options after
        /// toggling it.
        /// </summary>
        public bool Checked { get; set; }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        private bool _enabled = true;

        /// <summary>
        /// Only checked items may be dragged, so reordering stays inside the active block at the
        /// top of the list.
        /// </summary>
        public bool CanBeDragged => Checked;

        public EngineSensorItem(OptionalSensors sensor, string text, string uom, ImageSource icon, bool isChecked)
        {
            Sensor = sensor;
            Text = text;
            Uom = uom;
            Icon = icon;
            Checked = isChecked;
        }

        public EngineSensorItem(OptionalSensors sensor, bool isChecked)
        {
            // The metric flag and unit choices are read once here, so an item keeps its units
            // until it is rebuilt.
            bool isMetric = DependencyService.Get<IUserSettings>().IsMetric;
            SpeedUnits speedUnits = DependencyService.Get<IUserSettings>().SpeedUnitsSelection;
            VolumeUnits volumeUnits = DependencyService.Get<IUserSettings>().VolumeUnitsSelection;

            string speed;
            // Any speed setting other than knots or KPH falls back to MPH.
            switch (speedUnits)
            {
                case SpeedUnits.Knots:
                    speed = AppResources.KnotsAbbreviation;
                    break;
                case SpeedUnits.KPH:
                    speed = "KPH";
                    break;
                default:
                    speed = "MPH";
                    break;
            }

            Sensor = sensor;
            Checked = isChecked;

            switch (sensor)
            {
                case OptionalSensors.Rpm:
                    Text = AppResources.RPM;
                    Uom = AppResources.RPM;
                    Icon = new FileImageSource() { File = "RpmIconWhite.png" };
                    break;
                case OptionalSensors.CoolantTemperature:
                    Text = AppResources.CoolantTemperature;
                    Uom = isMetric ? "°C" : "°F";
                    Icon = new FileImageSource() { File = "CoolantTempWhite.png" };
                    break;
                case OptionalSensors.Battery:
                    Text = AppResources.Battery;
                    Uom = AppResources.VoltageUnits;
                    Icon = new FileImageSource() { File = "BatteryWhite.png" };
                    break;
                case OptionalSensors.CoolantPressure:
                    // Labels for these sensors get a leading asterisk; the other sensors have
                    // none.
                    Text = "*" + AppResources.CoolantPressure;
                    Uom = isMetric ? AppResources.PressureUnitsMetric : AppResources.PressureUnits;
                    Icon = new FileImageSource() { File = "CoolantPressureWhite.png" };
                    break;
                case OptionalSensors.OilPressure:
                    Text = "*" + AppResources.OilPressure;
                    Uom = isMetric ? AppResources.PressureUnitsMetric : AppResources.PressureUnits;
                    Icon = new FileImageSource() { File = "OilWhite.png" };
                    break;
                case OptionalSensors.TrimPosition:
                    Text = "*" + AppResources.TrimPosition;
                    Uom = "%";
                    Icon = new FileImageSource() { File = "ButtonNav.png" };
                    break;
                case OptionalSensors.FuelLevel1:
                    Text = "*" + AppResources.FuelLevel1;
                    Uom = "";
                    Icon = new FileImageSource() { File = "FuelWhite.png" };
                    break;
                case OptionalSensors.FuelLevel2:
                    Text = "*" + AppResources.FuelLevel2;
                    Uom = "";
                    Icon = new FileImageSource() { File = "FuelWhite.png" };
                    break;
                case OptionalSensors.SeaTemperature:
                    Text = "*" + AppResources.SeaTemp;
                    Uom = isMetric ? "°C" : "°F";
                    Icon = new FileImageSource() { File = "SeaTempWhite.png" };
                    break;
                case OptionalSensors.Depth:
                    Text = "*" + AppResources.Depth;
                    Uom = isMetric ? "m" : "ft";
                    Icon = new FileImageSource() { File = "ButtonNav.png" };
                    break;
                case OptionalSensors.OilTemperature:
                    Text = "*" + AppResources.OilTemp;
                    Uom = isMetric ? "°C" : "°F";
                    Icon = new FileImageSource() { File = "OilWhite.png" };
                    break;
                case OptionalSensors.Speed:
                    Text = AppResources.SpeedLabel;
                    Uom = speed;
                    Icon = new FileImageSource() { File = "SpeedWhite.png" };
                    break;
                case OptionalSensors.CurrentFuelFlow:
                    Text = AppResources.CurrentFuelFlow;
                    // Liters give L/h, US gallons GPH, and any other volume setting the imperial
                    // GPH label; TotalFuelFlow below uses the same mapping.
                    Uom = volumeUnits == VolumeUnits.Liters ? "L/h" : volumeUnits == VolumeUnits.UsGallon ? "GPH" : "(impl.)GPH";
                    Icon = new FileImageSource() { File = "FuelWhite.png" };
                    break;
                case OptionalSensors.Fuel:
                    Text = AppResources.Fuel;
                    // Apart from UK gallons, the unit shown is the enum member's own name.
                    Uom = volumeUnits == VolumeUnits.UKGallon ? "(impl.)GAL" : volumeUnits.ToString();
                    Icon = new FileImageSource() { File = "FuelWhite.png" };
                    break;
                case OptionalSensors.EngineHours:
                    Text = AppResources.EngineHours;
                    Uom = AppResources.HoursAbbreviation;
                    Icon = new FileImageSource() { File = "EngineHoursWhite.png" };
                    break;
                case OptionalSensors.TotalFuelFlow:
                    Text = AppResources.TotalFuelFlow;
                    Uom = volumeUnits == VolumeUnits.Liters ? "L/h" : volumeUnits == VolumeUnits.UsGallon ? "GPH" : "(impl.)GPH";
                    Icon = new FileImageSource() { File = "FuelWhite.png" };
                    break;
                // A sensor without a case here throws, so a stored page containing such a value
                // makes LoadOptionalSensors throw while building its rows.
                default:
                    throw new ArgumentOutOfRangeException(nameof(sensor), sensor, null);
            }
        }
    }
}
