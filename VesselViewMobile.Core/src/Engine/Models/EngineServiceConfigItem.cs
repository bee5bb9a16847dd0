/*
 * Pairs a universal id with a display name.
 */
namespace VesselViewMobile.Core.Engine.Models
{
	public class EngineServiceConfigItem
	{
		public uint UniversalId { get; set; }

		public string Name { get; set; }
	}
}
