using System;

namespace VesselViewMobile.Cloud.Models.V1.Models.ApplicationStart
{
	/// <summary>
	/// One start of the app on a phone, with the rounded position it started at.
	/// </summary>
	public class ApplicationStartViewModel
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
