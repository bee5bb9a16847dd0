/*
 * Moments are records with an image path, time, position, description and an integer MomentType.
 * The base class holds these shared fields, and six subclasses add fields for their own kind; the
 * geo moment adds none. Fuel moments also link to a boat by both a realm id and a plain boat
 * profile id.
 */
using System;

namespace VesselViewMobile.Cloud.Models.V1.Models.Moment
{
	public class BaseMomentViewModel
	{
		public string RealmId { get; set; }
		public string ImagePath { get; set; }
		public DateTime TimeStamp { get; set; }
		/// <summary>
		/// Latitude and Longitude are double here, while PreferredDealerViewModel stores
		/// coordinates as decimal.
		/// </summary>
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string Description { get; set; }
		public int MomentType { get; set; }
		public bool IsDeleted { get; set; }

		public long LastModifiedDate { get; set; }
	}

	public class FishMomentViewModel : BaseMomentViewModel
	{
		public string FishType { get; set; }
		public float FishSize { get; set; }

	}

	public class FuelMomentViewModel : BaseMomentViewModel
	{
		public double StartingFuelLiters { get; set; }
		public double FuelAdjustmentLiters { get; set; }
		public string RealmBoatProfileId { get; set; }
		public string BoatProfileId { get; set; }
	}

	public class GeoMomentViewModel : BaseMomentViewModel
	{
	}

	public class HazardMomentViewModel : BaseMomentViewModel
	{
		public int BuoyIcon { get; set; }
		public string BuoyText { get; set; }
	}

	public class PhotoMomentViewModel : BaseMomentViewModel
	{
		public string Tags { get; set; }
	}

	public class SpeedMomentViewModel : BaseMomentViewModel
	{
		/// <summary>
		/// Peak speed and its RPM are held as strings, not numbers.
		/// </summary>
		public string PeakSpeed { get; set; }
		public string RPMAtPeakSpeed { get; set; }

	}
}
