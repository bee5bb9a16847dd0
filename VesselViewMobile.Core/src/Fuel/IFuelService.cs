/*
 * Declares starting a fuel log and ending it with an isSleep flag.
 */
namespace VesselViewMobile.Core.Fuel
{
    public interface IFuelService
    {
        void StartFuelLog();
        void EndFuelLog(bool isSleep);
    }
}
