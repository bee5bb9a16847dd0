/*
 * A user's chosen dealer, with contact and location details, decimal coordinates, a
 * contact-permission flag, a soft-delete flag and a long modification stamp.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer
{
	public class PreferredDealerViewModel
	{
		public string RealmId { get; set; }
		public string DealerId { get; set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public string City { get; set; }
		public string Country { get; set; }
		/// <summary>
		/// Coordinates are decimal here but double in the moment models.
		/// </summary>
		public decimal Latitude { get; set; }
		public decimal Longitude { get; set; }
		public string Phone { get; set; }
		public string Postal { get; set; }
		public string State { get; set; }
		public string Url { get; set; }
		public bool ContactPermission { get; set; }
		public bool IsDeleted { get; set; }
		public long LastModifiedDate { get; set; }
	}
}
