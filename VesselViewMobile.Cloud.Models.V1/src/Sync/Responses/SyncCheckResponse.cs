/*
 * A single boolean answer to a sync check, held in Data.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.Sync.Responses
{
	public class SyncCheckResponse
	{
		public bool Data { get; set; }
	}
}
