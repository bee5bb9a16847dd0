/*
 * Converts fuel volume, fuel economy, speed and distance from liters, km/L, kph and km into the
 * units selected in IUserSettings, and supplies the matching unit labels. Each method fetches the
 * settings through DependencyService on every call, so results follow the current selection
 * without caching. Volume and economy conversions round to a requested number of decimals.
 * ConvertDisplayDoubleToLiters reverses the volume conversion.
 */
using VesselViewMobile.Core.Settings;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Fuel
{
    public static class FuelUnitConverters
    {
        const double KILOMETER_TO_MILE = 0.62137119;
        /// <summary>
        /// Also serves as the km/h-to-knots factor in ConvertKPHToDisplayUOM.
        /// </summary>
        const double KILOMETER_TO_NAUTICALMILE = 0.539957;

        public static double ConvertLitersToDisplayDouble(double liters, int decimals = 1)
        {
            var rawUserSettings = DependencyService.Get<IUserSettings>();

            double vol;
            if (rawUserSettings.VolumeUnitsSelection != VolumeUnits.L)
            {
                // Any selection other than L or Gal uses the imperial-gallon factor. For example,
                // 10 L becomes 2.64172 US gal, shown as 2.6 with the default one decimal, or
                // 2.19969 imperial gallons, shown as 2.2.
                double ungalonValue = liters * (rawUserSettings.VolumeUnitsSelection == VolumeUnits.Gal ? 0.264172 : 0.219969);
                vol = ungalonValue;
            }
            else
            {
                vol = liters;
            }

            return System.Math.Round(vol, decimals);
        }

        public static double ConvertDisplayDoubleToLiters(double value)
        {
            var rawUserSettings = DependencyService.Get<IUserSettings>();
            // Inverse of ConvertLitersToDisplayDouble, without rounding: 2 US gal gives 7.57082356
            // L, and an unlisted selection returns the value unchanged.
            if (rawUserSettings.VolumeUnitsSelection != VolumeUnits.L)
            {
                switch (rawUserSettings.VolumeUnitsSelection)
                {
                    case VolumeUnits.Gal:
                        return value * 3.78541178;
                    case VolumeUnits.ImpGal:
                        return value * 4.54609;
                }
            }

            return value;
        }

        public static double ConvertKmPerLitersToDisplayUOM(double kmPerLiter, int decimals = 1)
        {
            // Returning early keeps the Lpnm and Lp100Km cases from dividing by zero.
            if(kmPerLiter == 0.0)
            {
                return 0.0;
            }

            var rawUserSettings = DependencyService.Get<IUserSettings>();
            double fuelEconomy = kmPerLiter;

            if (rawUserSettings.FuelEconomyUnitsSelection != FuelEconomyUnits.Kpl)
            {
                // For example, 4 km/L gives 9.408 mpg, shown as 9.4, while Lp100Km gives 100 / 4 =
                // 25; any selection not listed keeps the km/L value.
                switch (rawUserSettings.FuelEconomyUnitsSelection)
                {
                    case FuelEconomyUnits.Mpg:
                        fuelEconomy = kmPerLiter * 2.352;
                        break;
                    case FuelEconomyUnits.KpImpG:
                        fuelEconomy = kmPerLiter * 4.54609;
                        break;
                    case FuelEconomyUnits.Nmpl:
                        fuelEconomy = kmPerLiter * 0.539956803;
                        break;
                    case FuelEconomyUnits.Nmpg:
                        fuelEconomy = kmPerLiter * 2.04258;
                        break;
                    case FuelEconomyUnits.Lpnm:
                        // Liters per nautical mile is the reciprocal of nautical miles per liter.
                        fuelEconomy = 1.0 / (kmPerLiter * 0.539956803);
                        break;
                    case FuelEconomyUnits.Lp100Km:
                        fuelEconomy = 100.0 / kmPerLiter;
                        break;
                }
            }

            return System.Math.Round(fuelEconomy, decimals);
        }

        public static string GetFuelEconomyUOM()
        {
            var userSelection = DependencyService.Get<IUserSettings>().FuelEconomyUnitsSelection;

            switch (userSelection)
            {
                case FuelEconomyUnits.Mpg: return "mpg";
                case FuelEconomyUnits.Kpl: return "km/L";
                case FuelEconomyUnits.KpImpG: return "kpg(impl.)";
                case FuelEconomyUnits.Nmpl: return "nm/L";
                case FuelEconomyUnits.Lpnm: return "L/nm";
                case FuelEconomyUnits.Nmpg: return "nm/gal";
                case FuelEconomyUnits.Lp100Km: return "L/100km";
                default:
                    // An unlisted selection falls back to the enum member's name as its label.
                    return userSelection.ToString();
            }
        }

        /// <summary>
        /// Knots reuse the kilometer-to-nautical-mile factor, so 20 kph shows as about 10.8 knots.
        /// Unlike the volume and economy conversions, the result is not rounded, and an unlisted
        /// selection returns the kph value.
        /// </summary>
        public static double ConvertKPHToDisplayUOM(double kilometerPerHr)
        {
            const double KILOMETER_TO_MILEPERHOUR = 0.621371;
            const double KILOMETER_TO_KNOTS = KILOMETER_TO_NAUTICALMILE;

            var rawUserSettings = DependencyService.Get<IUserSettings>();
            switch (rawUserSettings.SpeedUnitsSelection)
            {
                case SpeedUnits.Kph: return kilometerPerHr;
                case SpeedUnits.Knots: return kilometerPerHr * KILOMETER_TO_KNOTS;
                case SpeedUnits.Mph: return kilometerPerHr * KILOMETER_TO_MILEPERHOUR;
            }

            return kilometerPerHr;
        }

        public static double ConvertDTEToDisplayUOM(double kiloMeters)
        {
            var rawUserSettings = DependencyService.Get<IUserSettings>();

            // Mi and Nm convert, while Km and any other selection return kilometers unchanged; for
            // example, 100 km becomes about 62.14 mi or 54.00 nm.
            if (rawUserSettings.DistanceUnitsSelection != DistanceUnits.Km)
            {
                switch (rawUserSettings.DistanceUnitsSelection)
                {
                    case DistanceUnits.Mi: return kiloMeters * KILOMETER_TO_MILE;
                    case DistanceUnits.Nm: return kiloMeters * KILOMETER_TO_NAUTICALMILE;
                }
            }

            return kiloMeters;
        }

        public static string GetDistanceToEmptyUOM()
        {
            switch (DependencyService.Get<IUserSettings>().DistanceUnitsSelection)
            {
                case DistanceUnits.Mi: return "mi";
                case DistanceUnits.Nm: return "nm";
                case DistanceUnits.Km: return "km";
            }

            return "mi";
        }

        public static string GetFuelFlowUOM()
        {
            var rawUserSettings = DependencyService.Get<IUserSettings>();

            switch (rawUserSettings.VolumeUnitsSelection)
            {
                case VolumeUnits.Gal: return "gph";
                case VolumeUnits.ImpGal: return "(impl.)gph";
                case VolumeUnits.L: return "L/h";
            }

            // GetFuelFlowUOM, GetFuelFlowUOMToUpper and GetFuelUOM all default to US-gallon labels
            // for an unlisted volume selection.
            return "gph";
        }
        public static string GetFuelFlowUOMToUpper()
        {
            var rawUserSettings = DependencyService.Get<IUserSettings>();

            switch (rawUserSettings.VolumeUnitsSelection)
            {
                case VolumeUnits.Gal: return "GPH";
                case VolumeUnits.ImpGal: return "(impl.)GPH";
                case VolumeUnits.L: return "L/h";
            }

            return "GPH";
        }

        public static string GetFuelUOM()
        {
            var rawUserSettings = DependencyService.Get<IUserSettings>();
            switch (rawUserSettings.VolumeUnitsSelection)
            {
                case VolumeUnits.Gal: return "GAL";
                case VolumeUnits.ImpGal: return "(impl.)GAL";
                case VolumeUnits.L: return "L";
            }

            return "GAL";
        }
    }
}
