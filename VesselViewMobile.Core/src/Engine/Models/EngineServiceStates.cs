namespace VesselViewMobile.Core.Engine.Models
{
   /// <summary>
   /// Represents the possible engine service states to track the connection status for sequencing
   /// </summary>
   public enum EngineServiceStates
	{
		/// <summary>
		/// The states run in the order the engine service sets up. The last two mark failures.
		/// </summary>
		CONNECTED,
		INITIALIZED,
		CHANNELSETUPCOMPLETE,
		USERVARSCOMPLETE,
		CHANNELCONFIGERROR,
		USERVARERROR
	}
}
