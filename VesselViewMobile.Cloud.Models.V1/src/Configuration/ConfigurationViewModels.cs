/*
 * Wraps a user's settings in a configuration object. Every setting, including switches such as
 * AutoSync and EasyConnect, is held as a string, with a long stamp for the last change.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.Configuration
{
	public class ConfigurationViewModel
	{
		/// <summary>
		/// Not initialized here, so it stays null until set.
		/// </summary>
		public SettingsViewModel Settings { get; set; }
	}

	public class SettingsViewModel
	{
		public string Sound { get; set; }
		public string SpeedUnits { get; set; }
		public string DistanceUnits { get; set; }
		public string VolumeUnits { get; set; }
		public string FuelEconomyUnits { get; set; }
		public string Language { get; set; }
		public string UnitsOfMeasure { get; set; }
		public string AutoSync { get; set; }
		public string EasyConnect { get; set; }

		public long LastModifiedDate { get; set; }
	}
}
