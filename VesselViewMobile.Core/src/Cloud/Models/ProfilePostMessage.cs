/*
 * Assembles a boat profile for posting to the cloud: vessel fields, a module data block and a list
 * of details for each engine. The camelCase property names serialize directly as the JSON keys.
 */
using System;
using System.Collections.Generic;
using GenericDataAccess.Profile;
using RealmDAL;
using Newtonsoft.Json;

namespace VesselViewMobile.Core.Cloud.Models
{
    [JsonObject]
    public class ProfilePostMessage
    {
        public string profileId {get; set; }
        public string userId {get;set;}
        public string moduleId {get;set;}
        public string boatName { get; set; } //users boat name
        public int numberOfEngines { get; set; }
        public string appVersion { get; set; }
        public string hullId { get; set; }
        public string length { get; set; }
        public string brand { get; set; }
        public string model { get; set; }
        public ProfilePostMessageModuleData moduleData { get; set; }
        /// <summary>
        /// Nothing here creates the engineInfo list, so it stays null until it is assigned.
        /// </summary>
        public List<ProfilePostMessageEngineInfo> engineInfo { get; set; }

    }

    [JsonObject]
    public class ProfilePostMessageModuleData
    {
        public string wirelessModuleSerialNumber { get; set; }
        public string wirelessModuleHardwareVersion { get; set; }
        public string mainAppVersion { get; set; }
        public string bootloaderVersion { get; set; }
        public string wirelessModuleSoftwareId { get; set; }
        public string wirelessModuleCalibrationId { get; set; }
        public string radioModel { get; set; }
        public string radioVersion { get; set; }

        /// <summary>
        /// The parameterless constructor lets Json.NET create an empty block when deserializing.
        /// </summary>
        public ProfilePostMessageModuleData()
        {

        }

        /// <summary>
        /// Copies each field from the module data; a null moduleData, or a null software or
        /// calibration id, throws NullReferenceException.
        /// </summary>
        public ProfilePostMessageModuleData(IModuleData moduleData)
        {

            wirelessModuleSerialNumber = moduleData.WirelessModuleSerialNumber;
            wirelessModuleHardwareVersion = moduleData.WirelessModuleHardwareVersion;
            mainAppVersion = moduleData.MainAppVersion;
            bootloaderVersion = moduleData.BootloaderVersion;
            // Replace removes every NUL character, not only trailing ones, and Trim then strips
            // surrounding whitespace, e.g. "ABC1 \0\0" becomes "ABC1".
            wirelessModuleSoftwareId = moduleData.WirelessModuleSoftwareID.Replace("\0", "").Trim();  //chop off trailing null
            wirelessModuleCalibrationId = moduleData.WirelessModuleCalibrationID.Replace("\0", "").Trim();
            radioModel = moduleData.RadioModel;
            radioVersion = moduleData.RadioVersion;
        }

    }

    [JsonObject]
    public class ProfilePostMessageEngineInfo
    {
        /// <summary>
        /// Holds engine identity, a verified-serial flag and hours, plus name, year and hp, which
        /// are kept as strings.
        /// </summary>
        public int engineId { get; set; }
        public string softwareId { get; set; }
        public string calibrationId { get; set; }
        public string serialNumber { get; set; }
        public bool isVerifiedSerialNumber { get; set; }
        public double hours { get; set; }
        public string model { get; set; }
        public string name { get; set; }                  //user friendly name
        public string year { get; set; }
        public string hp { get; set; }
    }


}
