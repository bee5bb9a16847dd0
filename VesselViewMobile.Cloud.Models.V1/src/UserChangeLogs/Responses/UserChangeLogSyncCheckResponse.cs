/*
 * Boolean result of a change-log sync check, carried in Data.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.UserChangeLogs.Responses
{
	public class UserChangeLogSyncCheckResponse
	{
		public bool Data { get; set; }
	}
}
