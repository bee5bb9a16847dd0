namespace VesselViewMobile.Core.Engine.Models
{
	/// <summary>
	/// Model representing a configuration option containing the key to find the DataSources in the embedded json resource, the database entry key name
	/// </summary>
	public partial class EngineServiceConfig
	{
		#region Base Class Override(s)
		/// <summary>
		/// For key "abc" this returns "engineservicecofnig:abc". A null key gives nothing after the
		/// colon.
		/// </summary>
		public override string ToString()
		{
			return $"engineservicecofnig:{EngineKey}";

		}
		#endregion

		#region Public Properties
		public string EngineKey { get; set; }
		#endregion
	}
}
