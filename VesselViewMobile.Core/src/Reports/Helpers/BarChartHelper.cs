/*
 * Static helpers for performance report bar charts. Each one picks a case by whether the chart or
 * bar name contains the text of a `BulletinData` member, such as MPH, GPH or MPG. From that they
 * give a unit label, a bar colour or a display value based on the user's unit settings.
 * `ConvertToUnitTypeString` builds on `ConvertToUnitTypeValue`, and `GetPropertyValue` reads the
 * raw value by property name.
 */
using System;
using MigraDocCore.DocumentObjectModel;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Performance.Models;
using VesselViewMobile.Core.Settings;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Reports.Helpers
{
	public class BarChartHelper
	{
		private static IUserSettings _userSettings;

		public BarChartHelper()
		{
		}

		public static string GetCurrentUOM(string selectedChart)
		{
			// Settings are fetched on every call, so a changed unit choice applies to the next
			// chart.
			_userSettings = DependencyService.Get<IUserSettings>();
			// MPH is tested before GPH, and a name matching neither is treated as fuel economy.
			if (selectedChart.Contains(BulletinData.MPH.ToString()))
			{
				switch (_userSettings.SpeedUnitsSelection)
				{
					case SpeedUnits.Knots:
						return SpeedUnits.Knots.ToString().ToUpper();
					case SpeedUnits.Mph:
						return SpeedUnits.Mph.ToString().ToUpper();
					default:
						// Any speed unit other than knots or mph gets the upper-cased `Kph` name,
						// "KPH".
						return SpeedUnits.Kph.ToString().ToUpper();
				}
			}
			else if (selectedChart.Contains(BulletinData.GPH.ToString()))
			{
				switch (_userSettings.VolumeUnitsSelection)
				{
					case VolumeUnits.L:
						return "LPH";
					case VolumeUnits.ImpGal:
						return "(impl.)GPH";
					default:
						return "GPH";
				}
			}
			else
			{
				switch (_userSettings.FuelEconomyUnitsSelection)
				{
					case FuelEconomyUnits.Mpg:
						return "MPG";
					case FuelEconomyUnits.Kpl:
						return "KPL";
					case FuelEconomyUnits.KpImpG:
						return "KPG(impl.)";
					case FuelEconomyUnits.Nmpl:
						return "NMPL";
					case FuelEconomyUnits.Nmpg:
						return "NMPG";
					case FuelEconomyUnits.Lpnm:
						return "LPNM";
					case FuelEconomyUnits.Lp100Km:
						return "L/100km";
					default:
						// Unlisted economy units fall back to the enum member's name.
						return _userSettings.FuelEconomyUnitsSelection.ToString();
				}
			}
		}

		public static double KmPerLiterToLiterPerHundredKm(double kmPerLiter)
		{
			// For example, 4 km/L gives 100 / 4 = 25 L/100km.
			return 100 / kmPerLiter;
		}

		/// <summary>
		/// Determines the color for a bar based on its unit type
		/// </summary>
		public static MigraDocCore.DocumentObjectModel.Color GetBarColor(string barName)
		{
			if (barName.Contains(BulletinData.MPH.ToString()))
				return Colors.Beige;
			if (barName.Contains(BulletinData.MPG.ToString()))
				return Colors.LightBlue;
			return Colors.Red;
		}

		/// <summary>
		/// Gets the actual numeric value from a PerformanceData object based on measurement name
		/// </summary>
		public static double GetPropertyValue(PerformanceData point, string selectedChart)
		{
			// Reads the property whose name equals `selectedChart` through reflection. The boxed
			// value is cast to double, for example point.MPH for the name "MPH".
			return (double)point.GetType().GetProperty(selectedChart)?.GetValue(point, null);
		}

		/// <summary>
		/// Converts a raw value to the display-formatted value
		/// </summary>
		public static double ConvertToUnitTypeValue(double value, string selectedChart)
		{
			_userSettings = DependencyService.Get<IUserSettings>();
			// Here GPH is tested first, then MPH, then MPG; the first match decides the
			// conversion.
			if (selectedChart.Contains(BulletinData.GPH.ToString()))
			{
				if (_userSettings.VolumeUnitsSelection == VolumeUnits.L)
				{
					// Values are kept in liters when liters are selected and are only rounded to
					// one decimal.
					return Math.Round(value, 1);
				}
				else
				{
					return FuelUnitConverters.ConvertLitersToDisplayDouble(value, 1);
				}
			}
			else if (selectedChart.Contains(BulletinData.MPH.ToString()))
			{
				return FuelUnitConverters.ConvertKPHToDisplayUOM(value);
			}
			else if (selectedChart.Contains(BulletinData.MPG.ToString()))
			{
				return FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(value, 1);
			}
			else
			{
				// Default fallback
				return Math.Round(value, 2, MidpointRounding.AwayFromZero);
			}
		}

		/// <summary>
		/// Formats a value for display on the bar
		/// </summary>
		public static string ConvertToUnitTypeString(double value, string selectedChart)
		{
			// Zero or negative values show as "0.0" without conversion.
			if (value <= 0)
				return "0.0";

			// The converted value is shown with one decimal. For example, 7.26 from the fallback
			// path shows as "7.3".
			return ConvertToUnitTypeValue(value, selectedChart).ToString("F1");
		}
	}
}
