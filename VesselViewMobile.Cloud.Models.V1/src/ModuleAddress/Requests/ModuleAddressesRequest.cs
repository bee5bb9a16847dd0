/*
 * Requests sending a user's module addresses, either one at a time or as a list; the device id
 * travels inside each address.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.ModuleAddress.Requests
{
	public class AddModuleAddressRequest
	{
		public string UserId { get; set; }
		public ModuleAddressViewModel Data { get; set; }
	}

	public class PushModuleAddressesRequest
	{
		public string UserId { get; set; }
		public List<ModuleAddressViewModel> Data { get; set; }
	}
}
