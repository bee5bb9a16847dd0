/*
 * Event payload carrying per-engine data, the active engine flags and an engine channel type.
 */
using System.Collections.Generic;
using VesselViewMobile.Core.DeviceData.Models;

namespace VesselViewMobile.Core.Engine.Models
{
  public class EngineDataEventArgs
  {
    public List<EngineData> Data { get; set; }
    public ActiveEngines ActiveEngines { get; set; }
    public EngineChannelType Channel { get; set; }
  }
}
