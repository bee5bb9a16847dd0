using GenericDataAccess.Profile;

namespace GenericDataAccess.Moments
{
    /// <summary>
    /// Fuel added to a boat: the fuel on board before and the amount added, in liters.
    /// </summary>
    public interface IFuelMoment : IMoment, IBoatProfileCloud
    {
        string RealmBoatProfileId { get; }
        double StartingFuelLiters { get; }
        double FuelAdjustmentLiters { get; }
        string GetShareText(string volumeUnit);
    }
}
