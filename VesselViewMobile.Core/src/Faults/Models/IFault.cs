/*
 * Describes one fault: its id, category, engine position flags, active state and timestamp.
 */
using System;

namespace VesselViewMobile.Core.Faults.Models
{
    public interface IFault
    {
        int FaultId { get; set; }
        FaultType FaultType { get; set; }
        Engine Position { get; set; }
        bool IsActive { get; set; }
        DateTime TimeStamp { get; set; }
    }
}
