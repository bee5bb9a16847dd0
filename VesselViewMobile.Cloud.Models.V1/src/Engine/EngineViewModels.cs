/*
 * Engine data grouped by boat. An EngineProfile pairs a boat profile id with its engines. Each
 * engine carries identifiers, runtime, specs stored as strings, optional warranty dates as
 * nullable longs, and maintenance items as a JSON string.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Engine
{
	public class EngineProfile
	{
		public string BoatProfileId { get; set; }
		public List<EngineViewModel> Engines { get; set; }
		public EngineProfile()
		{
			Engines = new List<EngineViewModel>();
		}
	}

	public class EngineViewModel
	{
		public string RealmId { get; set; }
		public string SoftwareId { get; set; }
		public string CalibrationId { get; set; }
		public string SerialNumber { get; set; }
		public bool IsVerifiedSerialNumber { get; set; }
		/// <summary>
		/// Runtime is decimal here, while EngineRuntimeData.Hours is double, so moving values
		/// between the two needs an explicit conversion.
		/// </summary>
		public decimal Runtime { get; set; }
		public string RealmBoatProfileId { get; set; }
		public int EngineId { get; set; }
		public long LastModifiedDate { get; set; }

		public string Description { get; set; }
		public string ModelNumber { get; set; }
		public string HorsePower { get; set; }
		public string Displacement { get; set; }
		public string NumberOfCylinders { get; set; }
		public string GearRatio { get; set; }
		public string YearBuilt { get; set; }
		/// <summary>
		/// A null value means no date was given for these warranty fields.
		/// </summary>
		public long? WarrantyStartDate { get; set; }
		public long? WarrantyEndDate { get; set; }
		public long? ExtendedWarrantyEndDate { get; set; }
		public string ExtendedWarrantyLevel { get; set; }
		public string RegistrationDealerNumber { get; set; }
		public string RegistrationCountry { get; set; }
		/// <summary>
		/// Kept as raw JSON text; nothing in these models parses it.
		/// </summary>
		public string MaintenanceItemsJSON { get; set; }
	}
}
