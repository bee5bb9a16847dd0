using System.Collections.Generic;
using System.Threading.Tasks;

using GenericDataAccess.ConnectedModules;

using VesselViewMobile.Core.DeviceData.Models;

namespace VesselViewMobile.Core.Bluetooth
{
   /// <summary>
   /// Manages the Bluetooth connection to the engine module.
   /// </summary>
   public interface IBLEService
   {
      #region Properties
      bool IsBluetoothEnabled { get; }

      /// <summary>
      /// True only while a module connection is open. MetricsManager reports this value.
      /// </summary>
      bool IsModuleConnected { get; }

      /// <summary>
      /// For BLE_RETURN_FROM_FINDER, should return true if
      /// we've had a previous connection, false otherwise.
      /// </summary>
      bool HadPreviousConnection { get; }
      #endregion

      #region Methods
      IDeviceInfo GetConnectedDeviceInfo();
      /// <summary>
      /// Call GetDiscoveredDevices after scanning has started to get results.
      /// </summary>
      Task StartScanning();
      /// <summary>
      /// Returns the discovered devices as strings.
      /// </summary>
      List<string> GetDiscoveredDevices();

      void StopScanning();

      /// <summary>
      /// Set the Last Connected Device after we make the connection
      /// and verify we can go to the File System.
      /// </summary>
      void SetLastConnectedDevice();

      /// <summary>
      /// By default this shows an alert and turns off broadcast. Pass false to suppress either one.
      /// </summary>
      Task Disconnect(bool showAlert = true, bool turnOffBroadcast = true);

      /// <summary>
      /// Run after ConnectToDevice so the module's services are known before reads or writes.
      /// </summary>
      void StartServiceDiscovery();

      /// <summary>
      /// Takes the address of one of the discovered devices.
      /// </summary>
      void ConnectToDevice(string deviceAddress);

      /// <summary>
      /// Writes data (as given by <paramref name="bleCharacteristicInfo"/>) to a characteristic
      /// as given to those internal services.
      /// <para>To notify engine service about writing UserVars, please call this function in
      /// case this is being written from somewhere else than from <see cref="VesselViewMobile.Core.Engine.EngineService"/>.</para>
      /// </summary>
      /// <param name="bleCharacteristicInfo"></param>
      void WriteCharacteristic(BLECharacteristicInfo bleCharacteristicInfo);

      /// <summary>
      /// ReadCharacteristic() is asynchronous.
      /// The SpeedService uses a timer to wait for communication
      /// in order to receive the response.  When it receives the response
      /// it will process it in the ProcessCharacteristicChanged() method
      /// </summary>
      /// <param name="bleCharacteristicInfo"></param>
      void ReadCharacteristic(BLECharacteristicInfo bleCharacteristicInfo);

      /// <summary>
      /// The indicate flag picks indications over notifications.
      /// </summary>
      void SetCharacteristicNotification(BLECharacteristicInfo bleCharacteristicInfo, bool indicate);

      /// <summary>
      /// need to check if ble device is in range, mainly for initial connection
      /// </summary>
      /// <param name="deviceAddress"></param>
      /// <returns></returns>
      bool IsDeviceInRange(string deviceAddress);
      #endregion
   }

   /// <summary>
   /// Possible results of a uservar write.
   /// </summary>
   public enum UserVarResponse
   {
      Success,
      Failure,
      Unknown,
      WrongSize,
      OutofOrder,
      CanFormat
   }
}
