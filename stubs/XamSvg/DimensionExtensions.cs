// Stand-in for XamSvg.Shared.Utils' DimensionExtensions: fitting a size into a box.
using System;
using XamSvg.Shared.Cross;

namespace XamSvg.Shared.Utils
{
    public static class DimensionExtensions
    {
        /// <summary>
        /// Scales width x height in place to fit fillWidth x fillHeight and returns the scale per
        /// axis. meet fits inside (100x50 into 200x200 gives 200x100), slice covers (gives 400x200),
        /// fill stretches (gives 200x200). A box side of 0 or less does not constrain: with both
        /// 0 the size stays as it is.
        /// </summary>
        public static Tuple<double, double> Scale(ref double width, ref double height, double fillWidth, double fillHeight, SvgFillMode fillMode)
        {
            if (width <= 0 || height <= 0)
                return Tuple.Create(1d, 1d);

            double? sx = fillWidth > 0 ? fillWidth / width : (double?)null;
            double? sy = fillHeight > 0 ? fillHeight / height : (double?)null;
            double scaleX, scaleY;
            if (fillMode == SvgFillMode.fill)
            {
                scaleX = sx ?? 1;
                scaleY = sy ?? 1;
            }
            else
            {
                double scale = sx == null ? sy ?? 1
                    : sy == null ? sx.Value
                    : fillMode == SvgFillMode.slice ? Math.Max(sx.Value, sy.Value) : Math.Min(sx.Value, sy.Value);
                scaleX = scaleY = scale;
            }
            width *= scaleX;
            height *= scaleY;
            return Tuple.Create(scaleX, scaleY);
        }
    }
}
