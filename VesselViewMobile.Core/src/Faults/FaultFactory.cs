/*
 * Picks a fault model by payload length: four bytes build a LegacyFault, nine bytes a
 * UniversalFault, and null or any other length returns null.
 */
using VesselViewMobile.Core.Faults.Models;

namespace VesselViewMobile.Core.Faults
{
    public static class FaultFactory
    {
        public static IFault GetFault(byte[] data)
        {
            IFault fault = null;
            
            if(data != null && data.Length == 4)
            {
                fault = new LegacyFault(data);
            }
            else if(data != null && data.Length == 9)
            {
                fault = new UniversalFault(data);
            }

            return fault;
        }
    }
}
