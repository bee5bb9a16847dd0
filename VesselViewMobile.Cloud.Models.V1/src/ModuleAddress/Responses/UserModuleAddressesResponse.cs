/*
 * Returns a user's module addresses; the constructor starts the list empty.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.ModuleAddress.Responses
{
	public class UserModuleAddressesResponse
	{
		public UserModuleAddressesResponse()
		{
			ModuleAddresses = new List<ModuleAddressViewModel>();
		}

		public string UserId { get; set; }
		public List<ModuleAddressViewModel> ModuleAddresses { get; set; }
	}
}
