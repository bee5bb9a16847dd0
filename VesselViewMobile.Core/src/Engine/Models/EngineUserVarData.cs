/*
 * Holds per-engine user variable values for up to four engines, numbered 1 to 4: software id,
 * calibration id and serial number. It also holds the active engines, fuel onboard and a module
 * id. All values are strings except FuelOnboard, which is an integer.
 */
namespace VesselViewMobile.Core.Engine.Models
{
	public class EngineUserVarData
	{
		public string ActiveEngines { get; set; }

		public int FuelOnboard { get; set; }

		public string Engine1SoftwareId { get; set; }

		public string Engine2SoftwareId { get; set; }

		public string Engine3SoftwareId { get; set; }

		public string Engine4SoftwareId { get; set; }

		public string Engine1CalibrationId { get; set; }

		public string Engine2CalibrationId { get; set; }

		public string Engine3CalibrationId { get; set; }

		public string Engine4CalibrationId { get; set; }

		public string Engine1SerialNumber { get; set; }

		public string Engine2SerialNumber { get; set; }

		public string Engine3SerialNumber { get; set; }

		public string Engine4SerialNumber { get; set; }

		public string ModuleID { get; set; }
	}
}
