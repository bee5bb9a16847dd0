/*
 * Reports whether an app update exists and whether it is mandatory.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.Updates.Responses
{
	public class UpdateCheckResponse
	{
		public bool IsUpdateAvailable { get; set; }
		public bool IsMandatory { get; set; }
	}
}
