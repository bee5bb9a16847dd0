/*
 * Carries an engine id and its engine hours.
 */
namespace VesselViewMobile.Core.Engine.Models
{
    public class EngineRunTimeEventArgs
    {
        public int EngineID { get; set; }
        public double EngineHours { get; set; } 
    }
}
