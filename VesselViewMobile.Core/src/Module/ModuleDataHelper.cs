/*
 * Parses indication packets from a wireless module into text or PID lists, and reassembles replies
 * that span several packets. ProcessCommand reads the page number and command from the first two
 * bytes and tracks page order in static fields. It then passes the packet to ParseCommand, which
 * picks a decoder by command. Multi-packet decoders append payloads to one static buffer sized by
 * a length field from page 0, so only one reply can be assembled at a time and GetIDSerialNumber
 * and GetDefaultPageData must not be interleaved. Text decoders report failure as "commanderror"
 * and an unfinished reply as "more".
 */
using System;
using System.Collections.Generic;
using System.Text;

using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Extensions;
using VesselViewMobile.Shared.BLE.Models;

namespace VesselViewMobile.Core.Module
{
    public class ModuleDataHelper
    {
        public ModuleDataHelper()
        {

        }

        /// <summary>
        /// Page number of the last accepted packet; a continuation page is accepted only when its
        /// number is exactly one more.
        /// </summary>
        static byte _currentPage;
        /// <summary>
        /// Command taken from page 0 and reused to decode every continuation page, since those
        /// pages carry payload right after their page byte.
        /// </summary>
        static ModuleCommands _currentCommand;
        /// <summary>
        /// Expected payload byte count of the reply being assembled, read from bytes 2 and 3 of
        /// page 0.
        /// </summary>
        static ushort _length;
        /// <summary>
        /// Payload bytes gathered so far; replaced on each page 0 and appended to by later pages.
        /// </summary>
        static List<byte> _indicationData;
        private static string COMMAND_ERROR = "commanderror";
        public static string ProcessCommand(BLECharacteristicData bcd)
        {
            string results = "";

            Bluetooth.BluetoothHelper.CheckData(bcd);

            if (bcd.Data.Length > 0)
            {
                // Page 0 starts a new reply: the page counter resets and byte 1 selects the
                // command.
                if (bcd.Data[0] == 0)
                {
                    _currentPage = bcd.Data[0];

                    _currentCommand = (ModuleCommands)bcd.Data[1];

                    results =(string) ParseCommand(_currentCommand, bcd.Data);
                }
                else if (++_currentPage == bcd.Data[0])
                {
                    // Reached only when this page is one past the previous one, e.g. page 2 after
                    // page 1; the increment in the test has already advanced the counter.
                    _currentPage = bcd.Data[0];

                    results = (string)ParseCommand(_currentCommand, bcd.Data);
                }
                else
                {
                    return COMMAND_ERROR;
                }
            }

            // An empty packet yields an empty string.
            return results;

        }
        /// <summary>
        /// Version commands and ID/serial commands return decoded text; every other command, listed
        /// or not, leaves the result empty.
        /// </summary>
        private static object ParseCommand(ModuleCommands command, byte[] data)
        {
            string result = "";
            switch (command)
            {
                case ModuleCommands.CommandVersion:
                case ModuleCommands.GetMainAppVersion:
                case ModuleCommands.GetBootloaderVersion:
                case ModuleCommands.GetRadioVersion:
                case ModuleCommands.GetWirelessModuleHardwareVersion:
                    {
                        result = GetVersion(data);
                        break;
                    }

                case ModuleCommands.GetWirelessModuleSoftwareID:
                case ModuleCommands.GetWirelessModuleCalibrationID:
                case ModuleCommands.GetRadioModel:
                case ModuleCommands.GetWirelessModuleSerialNumber:
                    {
                        result = GetIDSerialNumber(data);
                        break;
                    }

                case ModuleCommands.BroadcastData:
                case ModuleCommands.FactoryReset:
                case ModuleCommands.SetShutdownTimerDelay:
                case ModuleCommands.Simulator:

                    {
                        break;
                    }

                case ModuleCommands.GetShutdownTimerDelay:
                    {
                        break;
                    }

                case ModuleCommands.ResetFaultLog:
                case ModuleCommands.ResetStartLog:
                case ModuleCommands.TripLogAReset:
                case ModuleCommands.TripLogBReset:
                    {
                        break;
                    }

                case ModuleCommands.DownloadFaultLog:
                case ModuleCommands.DownloadStartLog:
                case ModuleCommands.DownloadTripLogA:
                case ModuleCommands.DownloadTripLogB:
                    {
                        break;
                    }

                case ModuleCommands.GetFaultLogLength:
                    {


                        break;
                    }

                case ModuleCommands.GetStartLogLength:
                    {


                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Formats a 6-byte version reply from bytes 2 to 5 as "a.b.c-d"; for example bytes
        /// 0,1,1,2,3,4 give "1.2.3-4". Any other length gives the error text.
        /// </summary>
        public static string GetVersion(byte[] data)
        {
            if (data.Length == 6)
            {
                string results = "";
                for (int i = 2; i < 6; i++)
                {
                    results += data[i];
                    switch (i)
                    {
                        case 2:
                        case 3:
                            results += ".";
                            break;
                        case 4:
                            results += "-";
                            break;
                    }
                }
                return results;
            }
            return COMMAND_ERROR;
        }

        /// <summary>
        /// Decodes a UTF-8 ID or serial string that may span several packets, relying on
        /// ProcessCommand to have set _currentPage for this packet first.
        /// </summary>
        public static string GetIDSerialNumber(byte[] data)
        {
            string IdSerialNumber = "";
            if (_currentPage == 0)
            {
                if (data.Length >= 4)
                {
                    // Page 0 layout: page byte, command byte, a 16-bit length read by BitConverter
                    // in the platform byte order, then payload from index 4.
                    _length = BitConverter.ToUInt16(data, 2);
                    _indicationData = new List<byte>();
                    byte[] slice = data.Slice(4, data.Length);
                    _indicationData.AddRange(slice);
                    // A reply whose 4-byte header plus payload exceeds 20 bytes must arrive with a
                    // first packet of at least 20 bytes; one that fits in 20 must match the packet
                    // length exactly. For example length 10 needs a 14-byte packet, while length
                    // 30 needs a first packet of 20 or more followed by further pages.
                    if (4 + _length > 20 && data.Length < 20 || (4 + _length <= 20 && 4 + _length != data.Length))
                    {
                        return COMMAND_ERROR;
                    }
                    if (4 + _length > 20)
                    {
                        // Tells the caller to wait for continuation pages.
                        return "more";
                    }
                }
                else
                {
                    return COMMAND_ERROR;
                }
            }
            else
            {
                // Continuation pages carry payload after their single page byte.
                _indicationData.AddRange(data.Slice(1, data.Length));
                if (_indicationData.Count < _length)
                {
                    return "more";
                }
            }

            // An exact byte count decodes the string, and more bytes than announced is an error;
            // e.g. 10 announced and 12 gathered fails.
            if (_indicationData.Count == _length)
            {
                IdSerialNumber = Encoding.UTF8.GetString(_indicationData.ToArray(), 0, _length);
            }
            else if (_indicationData.Count > _length)
            {
                return COMMAND_ERROR;
            }
            return IdSerialNumber;
        }

        /// <summary>
        /// Assembles a multi-page reply and returns up to 15 non-zero 16-bit values. It returns
        /// null while more pages are needed, and also on any exception, which is logged.
        /// </summary>
        public static List<uint> GetDefaultPageData(byte[] data)
        {
            try
            {
                if (data[0] == 0)
                {
                    _indicationData = new List<byte>();
                    // Page 0: the length comes from bytes 2 and 3 minus the two CRC bytes, and the
                    // payload starts at index 6; later pages skip only the page byte.
                    _length = BitConverter.ToUInt16(data, 2);
                    _length -= 2; // don't include crc
                    data = data.Slice(6, data.Length);
                }
                else
                {
                    data = data.Slice(1, data.Length);
                }
                // Unlike GetIDSerialNumber there is no over-length check here; bytes beyond
                // _length are kept but never read.
                _indicationData.AddRange(data);

                if (_indicationData.Count < _length)
                {
                    return null;
                }

                List<uint> pidValues = new List<uint>();
                // Reads a 16-bit value every 4 bytes, starting at offset 2; with _length 18 the
                // reads are at offsets 2, 6, 10 and 14. Zero values are skipped and reading stops
                // after 15 are collected.
                for (int i = 2; i < _length; i += 4)
                {
                    uint pid = BitConverter.ToUInt16(_indicationData.ToArray(), i);
                    if (pid != 0)
                    {
                        pidValues.Add(pid);
                        if (pidValues.Count >= 15)
                        {
                            break;
                        }
                    }
                }
                return pidValues;
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("ModuleService.DefaultModuleData : " + ex.Message);
                return null;
            }
        }
    }
}
