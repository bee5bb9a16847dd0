using GenericDataAccess.ConnectedModules;
using System;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Shared.Data.Models;

namespace VesselViewMobile.Core.Bluetooth
{
    /// <summary>
    /// Keeps the registered BLE services and characteristics, and builds the keys used to look up
    /// messages.
    /// </summary>
    public interface IBLEMessageBroker
    {
        #region Methods
        /// <summary>
        /// Adds the given service uuid to the internal service list if it does not already exists
        /// </summary>
        /// <param name="serviceinfo">The service uuid to check</param>
        void RegisterService(BLEServiceInfo serviceinfo);

        /// <summary>
        /// An overload that takes a GATT service.
        /// </summary>
        void RegisterService(GATTService service);

        /// <summary>
        /// Links a characteristic to its service uuid.
        /// </summary>
        void RegisterCharacteristic(string charuuid, string name, string serviceuuid);
        /// <summary>
        /// Builds DictionaryKey to be used in SPEEDCommand, to make the key
        /// of form "CharacteristicUUID;ServiceUUID;Type of read/write/notify/descwrite"
        /// </summary>
        /// <param name="name">The char name</param>
        /// <param name="type">The message type</param>
        /// <returns>The constructed dictionary key as a string</returns>
        string BuildMessageKey(string name, BLEMessageTypes type);
        #endregion
    }
}
