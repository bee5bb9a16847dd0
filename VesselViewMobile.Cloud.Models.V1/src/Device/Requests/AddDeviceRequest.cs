/*
 * Registration request describing a device: its id, owning user profile, serial number, operating
 * system and version, model and app version.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.Device.Requests
{
	public class AddDeviceRequest
	{
		public string DeviceId { get; set; }
		public string UserProfileId { get; set; }
		public string SerialNumber { get; set; }
		public string Os { get; set; }
		public string OsVersion { get; set; }
		public string Model { get; set; }
		public string AppVersion { get; set; }
	}
}
