/*
 * Routes characteristic and descriptor events from the BLE service to per-service message names,
 * so each subscriber hears only the characteristics it registered. Registration fills a table that
 * maps a characteristic UUID to a recipient holding the owning service's name and UUID. The
 * constructor subscribes to three MessagingCenter messages whose sender is IBLEService. Each event
 * looks up its UUID and is dropped when the UUID is unknown. Otherwise it is resent with
 * IBLEMessageBroker as sender under a key built from the service name and the event type.
 * Characteristics must be registered before their events arrive, or those events are lost.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Shared.Data.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(VesselViewMobile.Core.Bluetooth.BLEMessageBroker))]

namespace VesselViewMobile.Core.Bluetooth
{
    public class BLEMessageBroker : IBLEMessageBroker
    {
        /// <summary>
        /// Uses the default ordinal, case-sensitive string comparer, so UUID strings must match in
        /// case and format between registration and incoming events.
        /// </summary>
        private Dictionary<string, MessageRecipient> _CharacteristicTable;

        public BLEMessageBroker()
        {
            _CharacteristicTable = new Dictionary<string, MessageRecipient>();

            // Clearing first means this instance holds at most one handler per message name.
            UnsubscribeFromMessages();
            SubscribeToMessages();
        }

        private void SubscribeToMessages()
        {
            // Only messages sent with an IBLEService sender type reach these handlers; the same
            // message name sent by another sender type is not delivered here.
            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_CHANGED, (sender, arg) =>
            {
                OnCharacteristicChanged(arg);
            });
            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_WRITE, (sender, arg) =>
            {
                OnCharacteristicWrite(arg);
            });
            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_DESCRIPTOR_WRITE, (sender, arg) =>
            {
                OnDescriptorWrite(arg);
            });
        }
        private void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_CHANGED);
            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_WRITE);
            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_DESCRIPTOR_WRITE);
        }

        #region Broadcast Messages

        private void OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            // Events for a UUID that was never registered are dropped.
            string recipient = GetMessageRecipientFromCharUUID(bcd.UUID);
            if (recipient == null)
                return;

            // Example: a characteristic registered under service name "Engine Data" produces the
            // key "EngineData_CharacteristicChanged".
            string key = BuildMessageKey(recipient, BLEMessageTypes.CharacteristicChanged);

            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, key, bcd);
        }

        private void OnCharacteristicWrite(BLECharacteristicData bcd)
        {
            string recipient = GetMessageRecipientFromCharUUID(bcd.UUID);

            if (recipient == null)
                return;

            string key = BuildMessageKey(recipient, BLEMessageTypes.CharacteristicWrite);

            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, key, bcd);
        }

        private void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            string recipient = GetMessageRecipientFromCharUUID(bcd.UUID);

            if (recipient == null)
                return;

            string key = BuildMessageKey(recipient, BLEMessageTypes.DescriptorWrite);

            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, key, bcd);
        }

        #endregion Broadcast Messages

        #region Interface Functions

        /// <summary>
        /// Subscribers must build their keys through this same method to match what the broker
        /// sends. Only space characters are removed, so tabs or other whitespace stay in the key,
        /// and a null name throws on Replace.
        /// </summary>
        public string BuildMessageKey(string name, BLEMessageTypes type)
        {
            string event_name = name.Replace(" ", "");  // Remove any spaces in the event name

            StringBuilder sb = new StringBuilder();
            sb.Append(event_name);
            sb.Append("_");
            sb.Append(type.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// A UUID that is already present is ignored, so the first registration keeps its name and
        /// service UUID. A null UUID throws from the dictionary.
        /// </summary>
        public void RegisterCharacteristic(string charuuid, string name, string serviceuuid)
        {
            if (!_CharacteristicTable.ContainsKey(charuuid))
            {
                MessageRecipient recipient = new MessageRecipient();
                recipient.Name = name;
                recipient.SerivceUUID = serviceuuid;

                _CharacteristicTable.Add(charuuid, recipient);
            }
        }
        /// <summary>
        /// Every characteristic of the service is registered under the service's name, so all of
        /// them share one message key per event type.
        /// </summary>
        public void RegisterService(BLEServiceInfo serviceinfo)
        {
            foreach(BLECharacteristicInfo chaar in serviceinfo.Characteristics)
            {
                RegisterCharacteristic(chaar.CharacteristicUUID, serviceinfo.Name, serviceinfo.UUID);
            }
        }

        /// <summary>
        /// Same registration as the BLEServiceInfo overload, fed from the GATTService model's Uuid
        /// and Name.
        /// </summary>
        public void RegisterService(GATTService service)
        {
            foreach (GATTServiceCharacteristic chaar in service.Characteristics)
            {
                RegisterCharacteristic(chaar.Uuid, service.Name, service.Uuid);
            }
        }

        #endregion Interface Functions

        #region Private Functions

        /// <summary>
        /// Returns the owning service name, or null when the UUID is not registered or the stored recipient is null.
        /// </summary>
        private string GetMessageRecipientFromCharUUID(string charuuid)
        {
            MessageRecipient recipient;
            if (_CharacteristicTable.TryGetValue(charuuid, out recipient) && recipient != null)
                return recipient.Name;

            return null;
        }
        #endregion Private Functions

    }
}
