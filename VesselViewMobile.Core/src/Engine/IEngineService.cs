using System.Collections.Generic;
using System.Threading.Tasks;
using VesselViewMobile.Core.Engine.Models;

namespace VesselViewMobile.Core.Engine
{
   /// <summary>
   /// ActiveEngineCount and ActiveEngines count only engines turning above zero rpm.
   /// GetCurrentEngineData(id) returns one engine, and the overload without an id returns all of
   /// them. ReadGeneralUserVars reads only the defined uservars, while ReadAllUserVars reads the
   /// whole range.
   /// </summary>
   public interface IEngineService
	{
		#region Properties
		/// <summary>
		/// int representation of the number of engines that are moving (more than zero rpm) on the boat.
		/// </summary>
		int ActiveEngineCount { get; }

		/// <summary>
		/// List of ids representing which engines are moving (more than zero rpm) on the boat.
		/// </summary>
		ActiveEngines ActiveEngines { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Called to begin an instance, forwards that request on to the engine service
		/// </summary>
		Task Initialize();
      /// <summary>
      /// Checks the CAN data coming from the connected module.
      /// </summary>
      Task CheckCANData();
      /// <summary>
      /// Called to setup the CAN mechanisms (listeners, etc.)
      /// </summary>
      /// <returns></returns>
      Task SetChannelConfigs();

		/// <summary>
		/// gets the engine data object with the current engine data
		/// </summary>
		/// <returns></returns>
		EngineData GetCurrentEngineData(int id);

		/// <summary>
		/// gets the engine data object with the current engine data
		/// </summary>
		/// <returns></returns>
		List<EngineData> GetCurrentEngineData();

		/// <summary>
		/// Will start reading possible uservars on subscription to completion
		/// </summary>
		/// <returns></returns>
		Task ReadAllUserVars();
      /// <summary>
      /// Reads only vars that we've defined, not additional ones within the range
      /// </summary>
      /// <returns></returns>
      Task ReadGeneralUserVars();
      /// <summary>
      /// Resets the total fuel burned uservar to zero, notifies of total fuel burned clearing
      /// Is also used by the total fuel burned settings item
      /// </summary>
      Task ResetTotalFuelBurned();

		/// <summary>
		/// Forwards the  request to Engine Service to write uservar data
		/// </summary>
		/// <param name="data"></param>
		void WriteToFuelOnBoard(decimal data);

		/// <summary>
		/// gets the currently moving (more than zero rpm) engines
		/// </summary>
		/// <returns></returns>
		ActiveEngines GetCurrentActiveEngines();
		#endregion
	}
}
