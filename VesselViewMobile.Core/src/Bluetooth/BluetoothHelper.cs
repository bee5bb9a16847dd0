/*
 * Turns BLE characteristic bytes into text and back: hex strings with each byte pair swapped,
 * user-variable responses decoded into readable values, and user entries encoded as bytes.
 * ParseUserVar reads a page-0 header and looks up the item by id. It then either formats the value
 * at once or starts a buffer that later pages fill until the declared length is reached, and hands
 * the bytes to FormatUserVar. That buffer and the header values live in static fields shared by
 * every caller, so the pages of one response must arrive in order with no other response
 * interleaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Shared.Data.Models;
using VesselViewMobile.Core.Extensions;
using VesselViewMobile.Core.DeviceInfo;

namespace VesselViewMobile.Core.Bluetooth
{
    public static class BluetoothHelper
    {
        #region UserVar
        /// <summary>
        /// Value bytes collected so far for a multi-packet response; null until the first
        /// multi-packet header arrives.
        /// </summary>
        private static List<byte> _userVarIndicationData;
        /// <summary>
        /// Page number of the last packet accepted; the next continuation must carry this plus one.
        /// </summary>
        private static byte _currentPage;
        private static ushort _currentUserVar;
        private static SmartCraftDataItem _currentItem;
        private static byte _currentUserVarMessageType;
        /// <summary>
        /// Value length declared in header bytes 4-5; the buffer is complete when its count equals
        /// this.
        /// </summary>
        private static ushort _userVarLength;
        #endregion
        /// <summary>
        /// Returns false only when the swapped hex equals "FFFF00". Since SwitchBytes leaves the
        /// last slot of an odd-length array at zero, any 3-byte input beginning FF FF gives that
        /// string.
        /// </summary>
        public static bool CheckData(BLECharacteristicData bcd)
        {
            var result = ByteArrayToHexString(bcd.Data);
            if (string .Equals("FFFF00",result))
            {
                return false;
            }
            
                return true;

            
        }
        public static string ByteArrayToHexString(byte[] data)
        {
            // e.g.input is : 64 FC 16 00 08 09 9C BB 00 00 00 00 BB 0E 00 00 01 00 00 BE  
            //Should be: 16 FC 64 00 09 08 BB 9C 00 00 00 00 0E BB 00 00 00 01 BE 00 

				var flip_data = SwitchBytes(data);

				// BitConverter.ToString writes uppercase pairs joined by dashes, such as
				// "16-FC-64", and removing the dashes gives "16FC64".
				return BitConverter.ToString(flip_data).Replace("-", string.Empty);

        }

        /// <summary>
        /// Swaps each adjacent pair into a new array, so 01 02 03 04 becomes 02 01 04 03. For an
        /// odd length the final position is never written and stays 0, so 01 02 03 becomes 02 01
        /// 00.
        /// </summary>
        public static byte[] SwitchBytes(byte[] original)
        {
            // flips the bytes to print reverse  
            int len = original.Length;

            byte[] b = new byte[len];
            for (int i = 1; i < len; i += 2)
            {
                b[i - 1] = original[i];
                b[i] = original[i - 1];
            }

            return b;
        }

        #region User Variables
        /// <summary>
        /// Returns the formatted value when a response is complete and "more" while pages are still
        /// expected. Any other outcome gives the name of a UserVarResponse value. A successful
        /// acknowledgement or an exception gives an empty string.
        /// </summary>
        public static string ParseUserVar(byte[] data, List<SmartCraftDataItem> items)
        {
            string result = string.Empty;
            try
            {
                var userVarResponse = UserVarResponse.Success;
                SystemLog.Instance.Info(string.Format("ParseUserVar : Data.Length={0}", data.Length));
                if (data.Length > 0)
                {
                    SystemLog.Instance.Info(string.Format("ParseUserVar : data[0]={0}", data[0]));
                    // Page 0 with at least 4 bytes is a header. Bytes 1-2 hold the item id in
                    // BitConverter's platform byte order, and byte 3 holds the message type.
                    if (data[0] == 0 && data.Length >= 4)
                    {
                        _currentPage = data[0];
                        _currentUserVar = BitConverter.ToUInt16(data, 1);
                        // Null when no item has this id; the log line below then throws and the
                        // catch returns an empty string.
                        _currentItem = GetCurrentUserVar(_currentUserVar, items);
                        SystemLog.Instance.Info("ParseUserVar : _currentItem.Name set =" + _currentItem.Name);
                        _currentUserVarMessageType = data[3];
                        // Type 0 in exactly 5 bytes is an acknowledgement: byte 4 of 0 means
                        // Failure, 1 means Success, and anything else means Unknown.
                        if (_currentUserVarMessageType == 0 && data.Length == 5)
                        {
                            if (data[4] == 0)
                                userVarResponse = UserVarResponse.Failure;
                            else
                                if (data[4] == 1)
                                userVarResponse = UserVarResponse.Success;
                            else
                                userVarResponse = UserVarResponse.Unknown;
                        }
                        else
                            if (_currentUserVarMessageType == 1 && data.Length >= 6)
                        {
                            _userVarLength = BitConverter.ToUInt16(data, 4);
                            // A full 20-byte first page holds only 14 value bytes after the 6-byte
                            // header, so the rest must follow. With length 50, this page gives 14
                            // bytes, a 20-byte page 1 gives 19 and an 18-byte page 2 gives 17,
                            // reaching 50.
                            if (((6 + _userVarLength) > 20) && (data.Length == 20))  //multi-packet response
                            {
                                _userVarIndicationData = new List<byte>();
                                var userVarDataSlice = data.Slice(6, data.Length);
                                _userVarIndicationData.AddRange(userVarDataSlice);
                                result = "more";
                            }
                            else
                                if (((6 + _userVarLength) > 20) && (data.Length < 20))  //multi-packet response
                            {
                                // A value too long for one page arrived in a first page shorter
                                // than 20 bytes.
                                userVarResponse = UserVarResponse.WrongSize;  //this is an error
                            }
                            else
                                if ((6 + _userVarLength) == data.Length)  //single packet response (could be > 20 bytes)
                            {
                                result = FormatUserVar(data.Slice(6, 6 + _userVarLength), _currentItem);
                            }
                            else
                            {
                                userVarResponse = UserVarResponse.WrongSize;
                            }
                        }
                        else
                        {
                            userVarResponse = UserVarResponse.Unknown;
                        }
                    }
                    else
                    {
                        //are we next packet in sequence?
                        if (++_currentPage == data[0])
                        {
                            _currentPage = data[0];
                            // Continuation pages carry value bytes after their 1-byte page number.
                            // If no multi-packet header has created the buffer yet, this throws
                            // and the catch logs it.
                            _userVarIndicationData.AddRange(data.Slice(1, data.Length));
                            result = "more";
                            // An equal count finishes the value. A count still below the length
                            // keeps "more", and overshooting gives WrongSize.
                            if (_userVarIndicationData.Count == _userVarLength)
                            {
                                result = FormatUserVar(_userVarIndicationData.ToArray(), _currentItem);
                            }
                            else
                                if (_userVarIndicationData.Count > _userVarLength)
                            {
                                userVarResponse = UserVarResponse.WrongSize;
                            }
                        }
                        else
                        {
                            // The pre-increment in the test above has already moved _currentPage,
                            // so the expected page advances even though this packet was rejected.
                            userVarResponse = UserVarResponse.OutofOrder;
                        }
                    }

                }
                SystemLog.Instance.Info(string.Format("ParseUserVar : response={0}", userVarResponse));
                // Success is the default, so "more" and formatted values pass through. Every error
                // code replaces the result with its name, such as "OutofOrder".
                if (userVarResponse != UserVarResponse.Success)
                {
                    result = userVarResponse.ToString();
                }
                SystemLog.Instance.Info("ParseUserVar : result=" + result);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the caller gets whatever result held,
                // usually empty.
                SystemLog.Instance.Error("BluetoothHelper.ParseUserVar msg: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns the first item whose UniversalId equals id, or null when none does.
        /// </summary>
        public static SmartCraftDataItem GetCurrentUserVar(uint id, List<SmartCraftDataItem> items)
        {
            return items.Where(u => u.UniversalId == id).FirstOrDefault();
        }

        public static string FormatUserVar(byte[] data, SmartCraftDataItem item)
        {
            string result = string.Empty;
            // String items decode the whole array as UTF-8; every other type reads one value from
            // offset 0.
            if (item.Type == DataItemType.t_string)
            {
                result = Encoding.UTF8.GetString(data, 0, data.Length);
            }
            else
            {
                int startIndex = 0;
                FormatNonStringUserVar(data, ref result, item, ref startIndex);
            }
            return result;
        }


        /// <summary>
        /// Reads one value of the item's type at startIndex, scales it by Gain and appends its text
        /// to resp. It then moves startIndex past the bytes used, so repeated calls can walk
        /// several values in one array.
        /// </summary>
        private static void FormatNonStringUserVar(byte[] data, ref string resp, SmartCraftDataItem di, ref int startIndex)
        {
            int dataItemTypeSize = GetDataItemTypeSize(di.Type);
            bool showAsEnum = true;
            var strippedData = data.Slice(startIndex, startIndex + dataItemTypeSize);
            if (dataItemTypeSize > 0)
            {
                var respVal = ConvertBytesToDataItemType(strippedData, di);
                respVal = respVal * di.Gain;
                // Bit-field items print each field as "Name=value", joined by commas, with the
                // trailing separator trimmed. A negative scaled value makes Convert.ToUInt32 throw
                // OverflowException.
                if (di.Bits != null && di.Bits.Count > 0)
                {
                    foreach (var diBit in di.Bits)
                    {
                        resp = resp + diBit.Name + "=";
                        var val = Convert.ToUInt32(respVal);
                        // With value 180 (1011 0100), StartBit 2 and BitLength 3, shifting gives
                        // 45 (101101) and the mask 111 keeps 5.
                        val = val >> (int)diBit.StartBit;
                        var mask = (uint)0;
                        for (int i = 0; i < diBit.BitLength; i++)
                        {
                            mask = mask << 1;
                            mask = mask | 0x1;
                        }
                        val = val & mask;
                        if (di.EnumDictionary != null && di.EnumDictionary.Count > 0 && showAsEnum)
                        {
                            string strVal = val.ToString();
                            if (!di.EnumDictionary.TryGetValue((int)val, out strVal))
                                strVal = val.ToString();
                            resp = resp + strVal + ", ";
                        }
                        else
                        {
                            resp = resp + string.Format("{0:0}", val) + ", ";
                        }
                    }
                    resp = resp.TrimEnd(new char[] { ' ', ',' });
                }
                else if (di.EnumDictionary != null && di.EnumDictionary.Count > 0 && showAsEnum)
                {
                    // Convert.ToInt32 rounds to the nearest integer, halves to even, before the
                    // enum lookup; numbers missing from the dictionary print as digits.
                    int val = Convert.ToInt32(respVal);
                    string strVal = val.ToString();
                    if (!di.EnumDictionary.TryGetValue(val, out strVal))
                        strVal = val.ToString();
                    resp = resp + strVal;
                }
                else if (di.Gain < 1 && di.Gain > 0)
                {
                    // Gains between 0 and 1 produce fractions, shown with up to five decimals, so
                    // raw 1234 with gain 0.01 shows 12.34.
                    resp = resp + string.Format("{0:0.#####}", respVal);
                }
                else
                {
                    // Other values round to whole numbers, so 12.6 shows 13.
                    resp = resp + string.Format("{0:0}", respVal);
                }
            }
            else
            {
                // A type with no fixed size, including t_string and t_null, prints "---".
                resp = resp + "---";
            }
            startIndex = startIndex + dataItemTypeSize;
        }

        /// <summary>
        /// Gives the byte width of each fixed-size type. t_null, t_string and any unlisted type get
        /// 0, which callers treat as nothing to read.
        /// </summary>
        public static int GetDataItemTypeSize(DataItemType dataItemType)
        {
            var size = 0;
            switch (dataItemType)
            {
                case DataItemType.t_uint1:
                case DataItemType.t_sint1:
                case DataItemType.t_boolean:
                case DataItemType.t_Flag:
                case DataItemType.t_8bit:
                    size = 1;
                    break;
                case DataItemType.t_uint2:
                case DataItemType.t_sint2:
                case DataItemType.t_16bit:
                    size = 2;
                    break;
                case DataItemType.t_uint3:
                case DataItemType.t_sint3:
                    size = 3;
                    break;
                case DataItemType.t_uint4:
                case DataItemType.t_sint4:
                    size = 4;
                    break;
                case DataItemType.t_uint8:
                case DataItemType.t_sint8:
                    size = 8;
                    break;
                case DataItemType.t_null:
                default:
                    size = 0;
                    break;
            }
            return size;
        }
        public static double ConvertBytesToDataItemType(byte[] strippedData, SmartCraftDataItem di)
        {
            // An empty slice gives NaN, as does t_null or an unlisted type.
            if (strippedData.Length == 0)
            {
                return Double.NaN;
            }
            switch (di.Type)
            {
                case DataItemType.t_sint1:
                    return (sbyte)strippedData[0];
                case DataItemType.t_uint1:
                case DataItemType.t_boolean:
                case DataItemType.t_Flag:
                case DataItemType.t_8bit:
                    return (byte)strippedData[0];
                case DataItemType.t_sint2:
                    return BitConverter.ToInt16(strippedData, 0);
                case DataItemType.t_uint2:
                case DataItemType.t_16bit:
                    return BitConverter.ToUInt16(strippedData, 0);
                case DataItemType.t_uint3:
                    // Three-byte values get a zero fourth byte appended so BitConverter can read
                    // them as 32-bit integers.
                    var data = new List<byte>(strippedData);
                    data.Add(0);
                    return BitConverter.ToUInt32(data.ToArray(), 0);
                case DataItemType.t_sint3:
                    var data2 = new List<byte>(strippedData);
                    data2.Add(0);
                    return BitConverter.ToInt32(data2.ToArray(), 0);
                case DataItemType.t_uint4:
                    return BitConverter.ToUInt32(strippedData, 0);
                case DataItemType.t_sint4:
                    return BitConverter.ToInt32(strippedData, 0);
                case DataItemType.t_uint8:
                    // Magnitudes above 2^53 lose precision when widened to double.
                    return BitConverter.ToUInt64(strippedData, 0);
                case DataItemType.t_sint8:
                    return BitConverter.ToInt64(strippedData, 0);
                case DataItemType.t_null:
                default:
                    return Double.NaN;
            }
        }

        /// <summary>
        /// Encodes an entry by how it was typed rather than by the item's type. Only Decimal also
        /// uses the item's type and gain.
        /// </summary>
        public static byte[] ParseUserVarEntry(SmartCraftDataItem item, string data, DataType dataType)
        {
            byte[] result;
            switch (dataType)
            {
                case DataType.Null:
                    result = new byte[0];
                    break;
                case DataType.String:
                    result = Encoding.UTF8.GetBytes(data);
                    break;
                case DataType.Hex:
                    List<byte> byteResult = new List<byte>();
                    // Reads two hex digits per byte, so "0A1F" gives 0A 1F; an odd-length string
                    // makes the final Substring throw.
                    for (int i = 0; i < data.Length; i += 2)
                    {
                        byteResult.Add(Convert.ToByte(data.Substring(i, 2), 16));
                    }
                    result = byteResult.ToArray();
                    break;
                case DataType.Decimal:
                    result = ConvertDecimalEntry(item, data, dataType);
                    break;
                default:
                    result = new byte[0];
                    break;
            }
            return result;
        }

        public static byte[] ConvertDecimalEntry(SmartCraftDataItem item, string dataString, DataType dataType)
        {
            var entryResult = Convert.ToDouble(dataString) / item.Gain;
            byte[] result;
            // Each Convert call below rounds to the nearest integer and throws OverflowException
            // outside its target range.
            switch (item.Type)
            {
                case DataItemType.t_null:
                    result = new byte[0];
                    break;
                case DataItemType.t_uint1:
                    // One-byte values are widened to Int16, so two bytes are returned.
                    result = BitConverter.GetBytes((Int16)Convert.ToByte(entryResult));
                    break;
                case DataItemType.t_uint2:
                    result = BitConverter.GetBytes(Convert.ToUInt16(entryResult));
                    break;
                case DataItemType.t_uint3:
                    // Keeps the first three bytes of the 32-bit encoding, the low-order ones on a
                    // little-endian platform.
                    result = BitConverter.GetBytes(Convert.ToUInt32(entryResult)).Slice(0, 3);
                    break;
                case DataItemType.t_uint4:
                    result = BitConverter.GetBytes(Convert.ToUInt32(entryResult));
                    break;
                case DataItemType.t_uint8:
                    result = BitConverter.GetBytes(Convert.ToUInt64(entryResult));
                    break;
                case DataItemType.t_sint1:
                    result = BitConverter.GetBytes((Int16)Convert.ToSByte(entryResult));
                    break;
                case DataItemType.t_sint2:
                    result = BitConverter.GetBytes(Convert.ToInt16(entryResult));
                    break;
                case DataItemType.t_sint3:
                    result = BitConverter.GetBytes(Convert.ToInt32(entryResult)).Slice(0, 3);
                    break;
                case DataItemType.t_sint4:
                    result = BitConverter.GetBytes(Convert.ToInt32(entryResult));
                    break;
                case DataItemType.t_sint8:
                    result = BitConverter.GetBytes(Convert.ToInt64(entryResult));
                    break;
                case DataItemType.t_boolean:
                    // Any nonzero entry gives true, encoded as a single byte.
                    result = BitConverter.GetBytes(Convert.ToBoolean(entryResult));
                    break;
                case DataItemType.t_string:
                    // String items yield no bytes here; text goes through DataType.String instead.
                    result = new byte[0];
                    break;
                case DataItemType.t_Flag:
                    result = BitConverter.GetBytes((Int16)Convert.ToByte(entryResult));
                    break;
                case DataItemType.t_8bit:
                    result = BitConverter.GetBytes((Int16)Convert.ToByte(entryResult));
                    break;
                case DataItemType.t_16bit:
                    result = BitConverter.GetBytes(Convert.ToUInt16(entryResult));
                    break;
                default:
                    result = new byte[0];
                    break;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Pairs the service UUID with the UUID of its last characteristic; a service with no
        /// characteristics makes the index throw.
        /// </summary>
        public static BLECharacteristicInfo BuildBCI(GATTService service)
        {
            return new BLECharacteristicInfo()
            {
                ServiceUUID = service.Uuid,
                CharacteristicUUID = service.Characteristics[service.Characteristics.Length - 1].Uuid
            };
        }
    } //end of class BluetoothHelper
}
