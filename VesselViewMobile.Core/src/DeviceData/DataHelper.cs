/*
 * Turns one raw UDISmartCraftDataItem into a typed SmartCraftDataItem. It walks the raw type's
 * declared properties by reflection and handles each one by its name. Type and ReadWrite become
 * enums with a fallback, and Id becomes UniversalId. Min, Max and Gain become doubles, and the
 * Enum, Bits and AccessPoint text is split into collections. Any other property is copied as a
 * string onto the target property with the same name. Parsing errors are not caught here;
 * DeviceDataService catches them for each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Shared.Data.Models;

namespace VesselViewMobile.Core.DeviceData
{
    public static class DataHelper
    {
        public static SmartCraftDataItem ConvertToSmartCraftDataItem(UDISmartCraftDataItem udi)
        {
            var sci = new SmartCraftDataItem();

            // Target properties are matched by name, so each raw property reaching the
            // Min/Max/Gain or default branch needs a SmartCraftDataItem property of the same name,
            // or propMatch is null and SetValue throws.
            var skippedProperties = typeof(SmartCraftDataItem).GetTypeInfo().DeclaredProperties;

            foreach (var prop in typeof(UDISmartCraftDataItem).GetTypeInfo().DeclaredProperties)
            {
                if(string.Equals(prop.Name, "Type"))
                {
                    // The raw text gets a "t_" prefix before the case-sensitive parse, so a Type
                    // of "X" must match the member t_X; anything unmatched becomes t_null.
                    if (Enum.TryParse("t_" + udi.Type, out DataItemType type))
                    {
                        sci.Type = type;
                    }
                    else
                        sci.Type = DataItemType.t_null;
                }
                else if (string.Equals(prop.Name, "Id"))
                {
                    // Convert.ToUInt32 throws on negative or non-numeric text, and the exception
                    // aborts the whole item.
                    sci.UniversalId = Convert.ToUInt32(udi.Id);
                }
                else if (string.Equals(prop.Name, "Min") || string.Equals(prop.Name, "Max") || string.Equals(prop.Name, "Gain"))
                {
                    var propMatch = skippedProperties.Where(x => x.Name == prop.Name).FirstOrDefault();
                    var value = (string)prop.GetValue(udi);
                    // A "-" means no value, so the target keeps its default of 0.
                    if (!string.Equals(value, "-"))
                    {
						// Invariant culture makes "1.5" parse with a dot whatever the device
						// locale is.
						var dblValue = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                        propMatch.SetValue(sci, dblValue);
                    }
                }
                else if (string.Equals(prop.Name, "Enum"))
                {
                    sci.EnumDictionary = new Dictionary<int, string>();
                    // Braces and spaces are trimmed from the ends, pairs are split on commas, and
                    // key from name on a colon. For example "{0:Off, 1:On}" gives {0:"Off",
                    // 1:"On"}. A part without exactly one colon is skipped, a non-numeric key
                    // throws, and a repeated key throws from Dictionary.Add.
                    var values = udi.Enum.Trim(new char[] { '{', '}', ' ' });
                    if (values.Length > 0)
                    {
                        string[] keyValueParts = values.Split(',');

                        if (keyValueParts.Length > 0)
                        {
                            foreach (string keyValuePart in keyValueParts)
                            {
                                string[] keyValue = keyValuePart.Split(':');

                                if (keyValue.Length == 2)
                                {
                                    sci.EnumDictionary.Add(Convert.ToInt32(keyValue[0]), keyValue[1].Trim());
                                }
                            }
                        }
                    }
                }
                else if (string.Equals(prop.Name, "Bits"))
                {
                    sci.Bits = new List<DataItemBits>();
                    var values = udi.Bits.Trim(new char[] { '{', '}', ' ' });
                    if(values.Length > 0)
                    {
                        string[] keyValueParts = values.Split(',');

                        if(keyValueParts.Length > 0)
                        {
                            foreach(string keyValuePart in keyValueParts)
                            {
                                string[] keyValue = keyValuePart.Split(':');

                                if(keyValue.Length == 2)
                                {
                                    // Each key has the form start-length, so "{0-2:Mode}" adds
                                    // DataItemBits(0, 2, "Mode"). Parts whose key does not split
                                    // into exactly two pieces are skipped.
                                    string[] bitInfo = keyValue[0].Split('-');

                                    if(bitInfo.Length == 2)
                                    {
                                        sci.Bits.Add(new DataItemBits(Convert.ToUInt32(bitInfo[0]), Convert.ToUInt32(bitInfo[1]), keyValue[1].Trim()));
                                    }
                                }
                            }
                        }
                    }
                }
                else if (string.Equals(prop.Name, "ReadWrite"))
                {
                    // The parse is case-sensitive, and unrecognized text falls back to
                    // ReadWrite.None.
                    if (Enum.TryParse(udi.ReadWrite, out ReadWrite readWrite))
                    {
                        sci.ReadWrite = readWrite;
                    }
                    else
                    {
                        sci.ReadWrite = ReadWrite.None;
                    }
                }
                else if (string.Equals(prop.Name, "AccessPoint"))
                {
                    // Only braces are trimmed here. Every comma-separated part adds one entry,
                    // even an unparseable one, which becomes None. So "{}" yields a single None
                    // entry.
                    var apoints = udi.AccessPoint.Trim(new char[] { '{', '}' }).Split(new[] { "," }, StringSplitOptions.None);
                    sci.AccessPoint = new List<DataItemAccessPoint>();
                    foreach (var ap in apoints)
                    {
                        // This parse ignores case, unlike the Type and ReadWrite parses.
                        if (!Enum.TryParse(ap, true, out DataItemAccessPoint accessPoint))
                        {
                            accessPoint = DataItemAccessPoint.None;
                        }

                        sci.AccessPoint.Add(accessPoint);
                    }
                }
                else
                {
                    var propMatch = skippedProperties.Where(x => x.Name == prop.Name).FirstOrDefault();
                    var value = (string)prop.GetValue(udi);
                    propMatch.SetValue(sci, value);
                }
            }

            return sci;
        }
    }
}
