/*
 * Packs one channel's settings into a fixed 6-byte record, and can also render that record as hex
 * text. Both byte builders use the same layout: channel ID, engine mask, rate, samples, min and
 * max. They differ only in the engine mask.
 */
using System;

using VesselViewMobile.Core.Engine.Models;

namespace VesselViewMobile.Core.Engine
{
    public class ChannelConfigBuilder
    {


        public static string BuildConfigHexString(ChannelConfigInfo channel, int engines)
        {
            string hexVal = string.Empty;
            byte[] result = BuildConfigBytes(channel, engines);
            // BitConverter.ToString writes each byte as two uppercase hex digits and joins them
            // with hyphens.
            return BitConverter.ToString(result);
        }

        public static byte[] BuildConfigBytes(ChannelConfigInfo channel, int engines)
        {
            byte[] bytes = new byte[6];
            byte[] idBytes = BitConverter.GetBytes(channel.UniversalId);

            // Bytes 0 and 1 take the first two bytes from BitConverter.GetBytes. On a
            // little-endian platform these are the ID's low-order bytes.
            bytes[0] = idBytes[0];
            bytes[1] = idBytes[1];
            // The low nibble of byte 2 is a cumulative engine mask: 1 engine gives 0x01, 2 give
            // 0x03, 3 give 0x07 and 4 give 0x0F.
            bytes[2] |= (byte)(engines >= 1 ? 1 : 0);
            bytes[2] |= (byte)(engines >= 2 ? 2 : 0);
            bytes[2] |= (byte)(engines >= 3 ? 4 : 0);
            bytes[2] |= (byte)(engines == 4 ? 8 : 0);
            // Rate is split across two bytes. Its low 4 bits fill the high nibble of byte 2, and
            // bits 4–11 fill byte 3. For example, Rate 0x123 puts 3 in byte 2's high nibble and
            // 0x12 in byte 3.
            bytes[2] |= (byte)((channel.Rate & 0x0f) << 4);
            bytes[3] |= (byte)((channel.Rate & 0xfff0) >> 4);
            // Samples is shifted into bits 6–7 of byte 3 and ORed over the rate bits already
            // stored there.
            bytes[3] |= (byte)(channel.Samples << 6);
            bytes[4] |= channel.Min;
            bytes[5] |= channel.Max;
           
            return bytes;
        }

        public static byte[] BuildZeroConfigBytes(ChannelConfigInfo channel, int engines)
        {
            byte[] bytes = new byte[6];
            byte[] idBytes = BitConverter.GetBytes(channel.UniversalId);

            bytes[0] = idBytes[0];
            bytes[1] = idBytes[1];
            // The engine mask stays zero whatever engines holds.
            bytes[2] |= (byte)(0);
            bytes[2] |= (byte)((channel.Rate & 0x0f) << 4);
            bytes[3] |= (byte)((channel.Rate & 0xfff0) >> 4);
            bytes[3] |= (byte)(channel.Samples << 6);
            bytes[4] |= channel.Min;
            bytes[5] |= channel.Max;

            return bytes;
        }
    }
}
