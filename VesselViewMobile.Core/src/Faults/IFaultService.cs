/*
 * Declares the fault service contract: listing, checking and clearing active faults per engine or
 * for all engines, refreshing fault data asynchronously, and turning fault alerts on or off.
 */
using VesselViewMobile.Core.Faults.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VesselViewMobile.Core.Faults
{
    public interface IFaultService
    {
        //Alert Management
        void EnableFaultAlerts(bool notify);

        List<Fault> GetActiveFaults();
        List<Fault> GetActiveFaultsByEngineId(int engineId);
        bool CheckActiveFaultsByEngineId(int engineId);
        void ClearActiveFaultsByEngine(int engineId);
        void ClearAllActiveFaults();
        Task RefreshFaultData();
        bool CheckFaultIgnored(string key, int engineId);
        bool CheckFaultBlocked(string key, int engineId);
        /// <summary>
        /// The string returned here is the key that CheckFaultIgnored, CheckFaultBlocked and
        /// RemoveActiveFault take, always paired with an engine id.
        /// </summary>
        string GetFaultKey(IFault fault);

        bool HasActiveFaults { get; }

        void RemoveActiveFault(string faultKey, int engineId);

    }
}
