/*
 * Record tying a BLE address to a device and a boat profile, with a soft-delete flag.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.ModuleAddress
{
	public class ModuleAddressViewModel
	{
		public string RealmId { get; set; }
		public string RealmBoatProfileId { get; set; }
		public string DeviceId { get; set; }
		public string BLEAddress { get; set; }
		public bool IsDeleted { get; set; }
	}
}
