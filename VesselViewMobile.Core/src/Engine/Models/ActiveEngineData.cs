/*
 * Holds an engine count and an ActiveEngines flag set, which are stored separately.
 */
namespace VesselViewMobile.Core.Engine.Models
{
  public class ActiveEngineData
  {

    public int NumberOfEngines { get; set; }
    public ActiveEngines ActiveEngines { get; set; }

    public ActiveEngineData()
    {
    }
  }
}
