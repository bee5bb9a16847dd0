/*
 * Decodes a legacy fault packet from the raw bytes kept by BaseFault.
 */
using System;

namespace VesselViewMobile.Core.Faults.Models
{
    public class LegacyFault : BaseFault
    {

        public LegacyFault() { }
        public LegacyFault(byte[] data)
            : base(data)
        {
            SetFields();
        }

        private void SetFields()
        {
            if (_data != null)
            {
                // Byte 0 has the type in its low nibble and the engine in its high nibble; bit 0
                // of byte 1 is the active flag; bytes 2-3 hold the fault id.
                FaultType = (FaultType)(byte)(_data[0] & 0xF);
                Position = (Engine)(byte)(_data[0] >> 4);
                IsActive = (_data[1] & 1) != 0;
                FaultId = BitConverter.ToUInt16(_data, 2);
            }
        }
    }
}
