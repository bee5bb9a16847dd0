/*
 * Decodes a universal fault packet: the header byte and active bit as in LegacyFault, then a
 * packed 64-bit field built from the following bytes and split into severity, action, long and
 * short description ids, failure type and fault id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VesselViewMobile.Core.Extensions;

namespace VesselViewMobile.Core.Faults.Models
{
    public class UniversalFault : BaseFault
    {

        private byte[] _faultData;

        public byte FaultSeverity { get; set; }
        public ushort ActionId { get; set; }
        public ushort LongId { get; set; }
        public ushort ShortId { get; set; }
        public byte FailureTypeId { get; set; }

        public UniversalFault() { }
        public UniversalFault(byte[] data)
            : base(data)
        {
            SetFields();
        }

        private void SetFields()
        {
            if (_data != null)
            {
                FaultType = (FaultType)(byte)(_data[0] & 0xF);
                Position = (Engine)(byte)(_data[0] >> 4);
                IsActive = (_data[1] & 1) != 0;
                _faultData = _data.Slice(2, 9);
                ProcessFaultData();
            }
        }

        private void ProcessFaultData()
        {
            var df = new List<byte>(_faultData);
            // Pads to eight bytes so ToUInt64 can read a full word; any bytes past the eighth are
            // ignored.
            while (df.Count < 8)
            {
                df.Add(0x00);
            }
            // Bit ranges: severity 0-2, action 3-11, long id 12-22, short id 23-34, failure type
            // 35-41, fault id 42-55; bits 56-63 are not read. ToUInt64 uses the platform byte
            // order.
            var t = BitConverter.ToUInt64(df.ToArray(), 0);
            ulong tmp = 0;
            tmp = t & (ulong)0x7;
            FaultSeverity = (byte)tmp;

            tmp = t & (ulong)0xFF8;
            ActionId = (ushort)(tmp >> 3);

            tmp = t & (ulong)0x7FF000;
            LongId = (ushort)(tmp >> 12);

            tmp = t & (ulong)0x7FF800000;
            ShortId = (ushort)(tmp >> 23);

            tmp = t & (ulong)0x3F800000000;
            FailureTypeId = (byte)(tmp >> 35);

            tmp = t & (ulong)0xFFFC0000000000;
            FaultId = (ushort)(tmp >> 42);
        }
    }
}
