/*
 * Builds the whole sensor grid once, in the constructor, from the view model's ActiveSensors. For
 * each sensor, EnginePath decides whether it is per-engine. If it is, the row gets four value
 * cells bound to EngineN plus that path, each shown only while that engine is active. If it is
 * not, BoatPath supplies a view-model property for a single cell spanning the engine columns, or
 * the cell holds a fixed "-". The rows reflect ActiveSensors as it was at construction; later,
 * only the values change, through their bindings. Dispose drops the content and the binding
 * context.
 */
using System;
using VesselViewMobile.Core.Engine.Enums;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Engine
{
    /// <summary>
    /// One sensor page of the engine carousel: a row per active sensor of the page, with a value
    /// per active engine, or one value for the boat (speed, fuel remaining, total fuel flow).
    /// Sensors the view model has no reading for show "-".
    /// </summary>
    public class EngineInfoPrimaryView : ContentView, IDisposable
    {
        public EngineInfoPrimaryView(EngineInfoPrimaryViewModel vm)
        {
            BindingContext = vm;

            // Column 0 holds the icon and column 1 the sensor name, at twice the width of a value
            // column. Columns 2 to 5 hold one value per engine.
            var rows = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            int row = 0;
            foreach (OptionalSensors sensor in vm.ActiveSensors)
            {
                var item = new EngineSensorItem(sensor, true);
                rows.Children.Add(new Image { Source = item.Icon, HeightRequest = 30 }, 0, row);
                // The name cell shows the sensor text followed by its unit in parentheses.
                rows.Children.Add(new Label { Text = $"{item.Text} ({item.Uom})", TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 1, row);

                string enginePath = EnginePath(sensor);
                if (enginePath != null)
                {
                    // Engine n goes in column n + 1: engine 1 in column 2, engine 4 in column 5.
                    for (int engine = 1; engine <= 4; engine++)
                    {
                        var value = ValueLabel();
                        // The path becomes, for example, "Engine2.OilPressure", a property of that
                        // engine's display data on the binding context.
                        value.SetBinding(Label.TextProperty, $"Engine{engine}.{enginePath}");
                        // Binding IsVisible to IsActive hides the cell of any engine that is not
                        // reporting.
                        value.SetBinding(IsVisibleProperty, $"Engine{engine}.IsActive");
                        rows.Children.Add(value, engine + 1, row);
                    }
                }
                else
                {
                    var value = ValueLabel();
                    string boatPath = BoatPath(sensor);
                    if (boatPath != null)
                        value.SetBinding(Label.TextProperty, boatPath);
                    else
                        value.Text = "-";
                    // Grid Children.Add with left, right, top and bottom treats right and bottom
                    // as exclusive, so 2, 6 spans columns 2 to 5 in this row only.
                    rows.Children.Add(value, 2, 6, row, row + 1);
                }
                row++;
            }

            Content = new ScrollView { Content = rows };
        }

        private static Label ValueLabel()
        {
            return new Label { TextColor = Color.White, FontSize = 25, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
        }

        /// <summary>
        /// The EngineDisplayData reading a sensor is shown from, or null for a boat-wide sensor.
        /// </summary>
        private static string EnginePath(OptionalSensors sensor)
        {
            // Each returned string must match a property name on the engine display data. A wrong
            // name does not throw; the cell simply shows nothing.
            switch (sensor)
            {
                case OptionalSensors.Rpm:
                    return "RPM";
                case OptionalSensors.CoolantTemperature:
                    return "Temp";
                case OptionalSensors.Battery:
                    return "Voltage";
                case OptionalSensors.CoolantPressure:
                    return "BlockPressure";
                case OptionalSensors.OilPressure:
                    return "OilPressure";
                case OptionalSensors.OilTemperature:
                    return "OilTemp";
                case OptionalSensors.SeaTemperature:
                    return "SeawaterTemp";
                case OptionalSensors.CurrentFuelFlow:
                    return "FuelFlow";
                case OptionalSensors.EngineHours:
                    return "EngineHours";
                default:
                    // Any sensor not listed here is treated as boat-wide and goes on to BoatPath.
                    return null;
            }
        }

        private static string BoatPath(OptionalSensors sensor)
        {
            switch (sensor)
            {
                case OptionalSensors.Speed:
                    return "Speed";
                case OptionalSensors.Fuel:
                    return "FuelRemainingText";
                case OptionalSensors.TotalFuelFlow:
                    return "TotalFuelFlowText";
                default:
                    // A sensor that is neither per-engine nor listed here ends up as the fixed "-"
                    // cell.
                    return null;
            }
        }

        public void Dispose()
        {
            // Clearing Content and BindingContext detaches the labels' bindings from the view
            // model once the carousel is done with the view.
            Content = null;
            BindingContext = null;
        }
    }
}
