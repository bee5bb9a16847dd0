using System.Collections.Generic;

namespace VesselViewMobile.Core.Engine.Models
{
    /// <summary>
    /// A named group of maintenance items, ordered among its siblings by Sort.
    /// </summary>
    public class EngineMaintenanceGroup
	{
		/// <summary>
		/// The maintenance item group name.
		/// </summary>
		public string GroupName { get; set; }

		public int Sort { get; set; }

		/// <summary>
		/// A collection of the maintenance items.
		/// </summary>
		public ICollection<EngineMaintenanceItem> EngineMaintenanceItems { get; set; } = new List<EngineMaintenanceItem>();
	}
}
