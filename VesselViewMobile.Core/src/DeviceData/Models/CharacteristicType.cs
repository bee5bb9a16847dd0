/*
 * Lists four characteristic access combinations of notify, read and write.
 */
namespace VesselViewMobile.Core.DeviceData.Models
{
   public enum CharacteristicType
   {
      Notify,
      NotifyWrite,
      ReadOnly,
      ReadWrite
   }
}
