/*
 * Fault records grouped by boat. A FaultProfile holds a boat profile id and its faults. Each fault
 * carries numeric codes next to matching text fields, a raw JSON form, engine position and count,
 * and flags for deletion, translation, blocking and silencing.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Cloud.Models.V1.Models.Faults
{
	public class FaultProfile
	{
		public string BoatProfileId { get; set; }
		public List<FaultViewModel> Faults { get; set; }

		public FaultProfile()
		{
			this.Faults = new List<FaultViewModel>();
		}
	}

	public class FaultViewModel
	{
		public string RealmId { get; set; }
		public string RealmBoatProfileId { get; set; }
		public string BaseFaultJSON { get; set; }
		public string FaultKey { get; set; }
		public int FaultId { get; set; }
		public bool IsUniversalFault { get; set; }
		public string SoftwareVersion { get; set; }
		/// <summary>
		/// FaultTypeId, FailureTypeId, ActionId, ShortId and LongId each pair with a text field
		/// further down.
		/// </summary>
		public int FaultTypeId { get; set; }
		public int FailureTypeId { get; set; }
		public int ActionId { get; set; }
		public int ShortId { get; set; }
		public int LongId { get; set; }
		public int EnginePosition { get; set; }
		public long Timestamp { get; set; }
		public bool IsDeleted { get; set; }
		public long LastModifiedDate { get; set; }
		public int FaultCount { get; set; }
		public string FaultTypeText { get; set; }
		public string FailureTypeText { get; set; }
		public string ActionText { get; set; }
		public string ShortText { get; set; }
		public string LongText { get; set; }
		public bool IsTranslationComplete { get; set; }
		public bool IsBlocked { get; set; }
		public bool IsSilenced { get; set; }
	}
}
