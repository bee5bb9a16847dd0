/*
 * Two response shapes for settings: one nests them inside a configuration wrapper, the other
 * returns them directly.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.Configuration.Responses
{
	public class UserConfigurationResponse
	{
		public UserConfigurationResponse()
		{
			// Only the wrapper is created; its Settings stays null until assigned.
			this.Configuration = new ConfigurationViewModel();
		}
		public string UserId { get; set; }
		public ConfigurationViewModel Configuration { get; set; }
	}

	public class UserSettingsResponse
	{
		public string UserId { get; set; }
		public SettingsViewModel Settings { get; set; }
	}
}
