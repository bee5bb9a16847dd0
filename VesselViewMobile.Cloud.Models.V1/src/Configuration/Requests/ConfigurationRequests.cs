/*
 * Requests that send a user's settings from a device. The sync form adds a DateTime LastSyncDate,
 * while the update form carries only the settings.
 */
using System;

namespace VesselViewMobile.Cloud.Models.V1.Models.Configuration.Requests
{
	public class SyncSettingRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public SettingsViewModel Data { get; set; }
		public DateTime LastSyncDate { get; set; }
	}

	public class UpdateSettingsRequest
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public SettingsViewModel Data { get; set; }
	}
}
