// Stand-in for XamSvg.Shared.Cross: the colour, fill mode, colour mapping and matrix contracts.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace XamSvg.Shared.Cross
{
    /// <summary>
    /// A platform colour; the platform's setup registers how one is made.
    /// </summary>
    public interface IColor
    {
    }

    public static class CxColor
    {
        public static Func<IColor> CreateColor { get; set; }
    }

    /// <summary>
    /// How an image fits a box. Both spellings are in use, so each mode has two names.
    /// </summary>
    public enum SvgFillMode
    {
        /// <summary>Fits inside the box, keeping the aspect ratio.</summary>
        meet = 0,
        /// <summary>Covers the box, keeping the aspect ratio.</summary>
        slice = 1,
        /// <summary>Stretches to the box.</summary>
        fill = 2,
        PreserveAspectFit = meet,
        PreserveAspectFill = slice,
        Fill = fill,
    }

    /// <summary>
    /// A 2D transform applied to the image's viewport.
    /// </summary>
    public interface IMatrix
    {
    }

    /// <summary>
    /// Swaps colours of an image for others.
    /// </summary>
    public interface ISvgColorMapper
    {
    }

    public static class SvgColorMapperFactory
    {
        /// <summary>
        /// Reads "AARRGGBB=AARRGGBB;..." (old=new, hex, an optional leading '#'); anything else
        /// throws FormatException.
        /// </summary>
        public static ISvgColorMapper FromString(string mapping)
        {
            if (mapping == null)
                throw new ArgumentNullException(nameof(mapping));
            var map = new Dictionary<uint, uint>();
            foreach (var pair in mapping.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                if (parts.Length != 2)
                    throw new FormatException($"Invalid color mapping '{pair}'");
                map[ParseColor(parts[0])] = ParseColor(parts[1]);
            }
            return new SvgColorMapper(map);
        }

        static uint ParseColor(string text)
        {
            var hex = text.Trim().TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var color))
                throw new FormatException($"Invalid color '{text}'");
            // Without an alpha part the colour is opaque.
            return hex.Length == 6 ? 0xff000000 | color : color;
        }

        /// <summary>
        /// Holds the old-to-new colour pairs; drawing, which applies them, is not rebuilt.
        /// </summary>
        sealed class SvgColorMapper : ISvgColorMapper
        {
            readonly IReadOnlyDictionary<uint, uint> map;

            public SvgColorMapper(IReadOnlyDictionary<uint, uint> map)
            {
                this.map = map;
            }
        }
    }
}
