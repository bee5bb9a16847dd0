namespace VesselViewMobile.Core.Bluetooth.Models
{
    public enum BLEMessageTypes
    {
    /// <summary>
    /// Notify/Indicate messages need to have OnReceived
    /// event re-bound on the read.
    /// </summary>
    CharacteristicChanged,
        /// <summary>
        /// The read, write and descriptor-write results.
        /// </summary>
        CharacteristicRead,
        CharacteristicWrite,
        DescriptorWrite
    }
}
