/*
 * Describes an engine's maintenance record: an id, a parts catalog number, a name and its groups
 * of maintenance items.
 */
using System;
using System.Collections.Generic;


namespace VesselViewMobile.Core.Engine.Models
{
    public class EngineMaintenance
	{
		public Guid Id { get; set; }

		public string PartsCatalogNumber { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Initialized to an empty list so the collection is never null after construction.
		/// </summary>
		public ICollection<EngineMaintenanceGroup> EngineMaintenanceGroups { get; set; } = new List<EngineMaintenanceGroup>();
	}
}
