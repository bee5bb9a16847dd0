using System;

namespace VesselViewMobile.Cloud.Models.V1.Models.ApplicationConnection
{
	/// <summary>
	/// One connection of the app to a module, with the rounded position it was made at.
	/// </summary>
	public class ApplicationConnectionViewModel
	{
		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public decimal Latitude { get; set; }
		public decimal Longitude { get; set; }
		public string OS { get; set; }
		public string OSVersion { get; set; }
		public string AppVersion { get; set; }
		public string Model { get; set; }
		public DateTime Timestamp { get; set; }
	}
}
