using System.Runtime.CompilerServices;


namespace VesselViewMobile.Core.Engine.Models
{
/// <summary>
/// One maintenance entry as a name and a text value, ordered by Sort.
/// </summary>
public class EngineMaintenanceItem
	{
		/// <summary>
		/// The maintenance item name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The maintenance item value.
		/// </summary>
		public string Value { get; set; }

		public int Sort { get; set; }
	}
}
