/*
 * Recovers the words drawn on a PDF's pages so tests can check its text. Of reads every stream in
 * the file and inflates each one. It then builds a glyph-to-character map from the ToUnicode
 * ranges, and decodes each hex string shown with Tj through that map. Inflate hands a stream back
 * as it stands when it is not zlib data, so streams that were never compressed can still be
 * searched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The words a PDF shows: its text strings are glyph numbers, turned back into characters with
    /// the font's ToUnicode table.
    /// </summary>
    static class PdfText
    {
        public static string Of(string file)
        {
            var raw = File.ReadAllBytes(file);
            // Latin1 maps each byte to one char and back, so the stream bytes survive the round
            // trip through the regex. The lazy match stops at the first endstream after each
            // stream keyword.
            var streams = Regex.Matches(Encoding.Latin1.GetString(raw), @"stream\r?\n(.*?)endstream", RegexOptions.Singleline)
                .Select(m => Inflate(Encoding.Latin1.GetBytes(m.Groups[1].Value)))
                .ToList();

            var glyphs = new Dictionary<string, char>();
            // Only streams holding a bfrange block count as ToUnicode maps, and later ranges
            // overwrite earlier ones for the same glyph code.
            foreach (var cmap in streams.Where(s => s.Contains("beginbfrange")))
            {
                // Only the range form with three 4-digit hex codes is read. For example,
                // <0003><0005><0041> maps glyphs 0003, 0004 and 0005 to 'A', 'B' and 'C'.
                foreach (Match m in Regex.Matches(cmap, @"<([0-9A-F]{4})><([0-9A-F]{4})><([0-9A-F]{4})>"))
                {
                    int first = int.Parse(m.Groups[1].Value, NumberStyles.HexNumber);
                    int last = int.Parse(m.Groups[2].Value, NumberStyles.HexNumber);
                    int unicode = int.Parse(m.Groups[3].Value, NumberStyles.HexNumber);
                    for (int g = first; g <= last; g++)
                        glyphs[g.ToString("X4")] = (char)(unicode + g - first);
                }
            }

            var words = new List<string>();
            // Text-showing streams are recognised by a Tj operator. Each hex string before it is
            // cut into 4-digit glyph codes, and any code the maps lack becomes '?'.
            foreach (var content in streams.Where(s => s.Contains(" Tj")))
            {
                foreach (Match m in Regex.Matches(content, @"<([0-9A-F]*)> Tj"))
                {
                    var hex = m.Groups[1].Value;
                    // Integer division drops any trailing hex digits short of a full code.
                    words.Add(new string(Enumerable.Range(0, hex.Length / 4)
                        .Select(i => glyphs.TryGetValue(hex.Substring(i * 4, 4), out var c) ? c : '?').ToArray()));
                }
            }
            // Each string shown becomes one word, so the result is the shown strings in stream
            // order, separated by single spaces.
            return string.Join(" ", words);
        }

        static string Inflate(byte[] data)
        {
            try
            {
                // ZLibStream needs the zlib header. Data without it throws InvalidDataException,
                // which sends the bytes back undecoded.
                using var input = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress);
                using var output = new MemoryStream();
                input.CopyTo(output);
                return Encoding.Latin1.GetString(output.ToArray());
            }
            catch (InvalidDataException)
            {
                return Encoding.Latin1.GetString(data);
            }
        }
    }
}
