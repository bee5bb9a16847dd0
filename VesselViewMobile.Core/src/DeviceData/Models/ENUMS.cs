/*
 * Enumerations that describe data items: value representation, item type codes, read/write access,
 * measurement unit, access point, and metric or standard units.
 */
using System;

namespace VesselViewMobile.Core.DeviceData.Models
{
   public enum DataType
   {
      Null,
      String,
      Hex,
      Decimal
   }

   public enum DataItemType
   {
      t_null,
      t_uint1,
      t_uint2,
      t_uint3,
      t_uint4,
      t_uint8,
      t_sint1,
      t_sint2,
      t_sint3,
      t_sint4,
      t_sint8,
      t_boolean,
      t_string,
      t_Flag,
      t_8bit,
      t_16bit
   }

   public enum ReadWrite
   {
      None,
      R,
      W,
      RW
   }

   public enum SmartCraftUnitTypes
   {
      NA,
      revsminute,
      enumerated,
      kPa,
      litershour,
      percent,
      Hz,
      Bitfield,
      Flag,
      ADCounts,
      degreesC,
      minutes,
      volts,
      meters,
      kmhour,
      liters

   }

   /// <summary>
   /// Flags values combine bitwise, so Channel | UserVar gives 3. A HasFlag check against None
   /// returns true for any value.
   /// </summary>
   [Flags]
   public enum DataItemAccessPoint : ushort
   {
      None = 0,
      Channel = 1,
      UserVar = 2,

   }

   public enum UnitType
    {
        METRIC,
        STANDARD
    }
}
