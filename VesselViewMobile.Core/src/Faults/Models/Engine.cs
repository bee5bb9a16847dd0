/*
 * Defines engine positions and fault categories, each backed by a single byte.
 */
using System;

namespace VesselViewMobile.Core.Faults.Models
{
    /// <summary>
    /// Each engine is its own bit, so positions combine, e.g. Engine1 | Engine3 = 5.
    /// </summary>
    [Flags]
    public enum Engine : Byte
    {
        None = 0,
        Engine1 = 1,
        Engine2 = 2,
        Engine3 = 4,
        Engine4 = 8
    }

    public enum FaultType : Byte
    {
        Unknown,
        Universal,
        Legacy
    }
}
