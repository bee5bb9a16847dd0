/*
 * Maintenance log shapes. A MaintenanceProfile groups log entries by boat profile id. Each entry
 * records one service on an engine, with date, hours and notes, and owns items linked back by
 * MaintenanceLogEntryRealmId and marked as inspected or replaced. Both lists start empty.
 */
using System;
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Maintenance
{
	public class MaintenanceLogEntryViewModel
	{
		public string RealmId { get; set; }
		public string RealmBoatProfileId { get; set; }
		/// <summary>
		/// DateOfService is a DateTime, unlike the long LastModifiedDate stamp below.
		/// </summary>
		public DateTime DateOfService { get; set; }
		public decimal HoursAtService { get; set; }
		public string Notes { get; set; }
		public int EngineId { get; set; }
		/// <summary>
		/// An int code; nothing here maps its values.
		/// </summary>
		public int ServicedBy { get; set; }
		public string DealerName { get; set; }
		public List<MaintenanceLogItemViewModel> MaintenanceLogItems { get; set; }
		public long LastModifiedDate { get; set; }
		public bool IsDeleted { get; set; }
		public MaintenanceLogEntryViewModel()
		{
			MaintenanceLogItems = new List<MaintenanceLogItemViewModel>();
		}
	}

	public class MaintenanceLogItemViewModel
	{
		public string RealmId { get; set; }
		public string MaintenanceLogEntryRealmId { get; set; }
		public string MaintenanceItemType { get; set; }
		public bool Inspected { get; set; }
		public bool Replaced { get; set; }
		public long LastModifiedDate { get; set; }
	}

	public class MaintenanceProfile
	{
		public string BoatProfileId { get; set; }
		public List<MaintenanceLogEntryViewModel> MaintenanceLogs { get; set; }
		public MaintenanceProfile()
		{
			MaintenanceLogs = new List<MaintenanceLogEntryViewModel>();
		}
	}
}
