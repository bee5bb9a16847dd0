/*
 * Holds a fault's settable details and keeps any raw bytes given at construction in a protected
 * field for derived classes.
 */
using System;
namespace VesselViewMobile.Core.Faults.Models
{
    public class BaseFault : IFault
    {
        protected byte[] _data;

        public FaultType FaultType { get; set; }
        public int FaultId { get; set; }
        public Engine Position { get; set; }
        public bool IsActive { get; set; }
        public DateTime TimeStamp { get; set; }

        public BaseFault()
        {
        }

        public BaseFault(byte[] data)
        {
            // Stores the caller's array itself, not a copy; the parameterless constructor leaves
            // it null.
            _data = data;
        }
    }
}
