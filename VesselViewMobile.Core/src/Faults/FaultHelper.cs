/*
 * Maps engine numbers 1 to 4 to and from the Engine enum, and looks up the software ID of the
 * engine a fault belongs to. GetSoftwareVersionForFault turns the fault's Position back into a
 * number with GetFaultEngineIdByPosition. It then reads that engine's info from the current boat
 * profile, which it gets through Xamarin.Forms DependencyService.
 */
using System;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Profile;

namespace VesselViewMobile.Core.Faults
{   
    /// <summary>
    /// Contains helper methods for parsing and validating faults
    /// </summary>
    public static class FaultHelper
    {
        /// <summary>
        /// Retrieves the Engine Fault Position for the given engineId
        /// </summary>
        public static Models.Engine GetFaultEnginePosition(int engineId)
        {
            switch (engineId)
            {
                case 1:
                    return Models.Engine.Engine1;
                case 2:
                    return Models.Engine.Engine2;
                case 3:
                    return Models.Engine.Engine3;
                case 4:
                    return Models.Engine.Engine4;
                default:
                    // Any number outside 1 to 4, including 0, throws instead of returning a
                    // default position.
                    throw new Exception("Invalid EngineId passed: Fault Engine Position does not exist");
            }
        }

        /// <summary>
        /// Retrieves the EngineId for the given engine Position
        /// </summary>
        public static int GetFaultEngineIdByPosition(Models.Engine pos)
        {
            switch (pos)
            {
                case Models.Engine.Engine1:
                    return 1;
                case Models.Engine.Engine2:
                    return 2;
                case Models.Engine.Engine3:
                    return 3;
                case Models.Engine.Engine4:
                    return 4;
                default:
                    throw new Exception("Invalid EngineId passed: Fault Engine Position does not exist");
            }
        }

        public static string GetSoftwareVersionForFault(IFault fault)
        {
            // If Current, the engine info or SoftwareId is null, the ?. chain below returns null
            // instead of throwing; the fault itself must not be null.
            var boatProfile = Xamarin.Forms.DependencyService.Get<IProfileService>().Current;
            
            switch (GetFaultEngineIdByPosition(fault.Position))
            {
                case 1:
                    // NUL characters are removed before trimming, so "ABC 1\0\0 " becomes "ABC 1".
                    return boatProfile?.GetEngineInfo(1)?.SoftwareId?.Replace("\0", "")?.Trim();
                case 2:
                    return boatProfile?.GetEngineInfo(2)?.SoftwareId?.Replace("\0", "")?.Trim();
                case 3:
                    return boatProfile?.GetEngineInfo(3)?.SoftwareId?.Replace("\0", "")?.Trim();
                case 4:
                    return boatProfile?.GetEngineInfo(4)?.SoftwareId?.Replace("\0", "")?.Trim();
                default:
                    return String.Empty;
            }
        }
    }
}
