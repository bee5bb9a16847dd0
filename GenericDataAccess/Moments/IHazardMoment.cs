/*
 * A moment marking a hazard, with buoy text and icon.
 */
namespace GenericDataAccess.Moments
{
    public interface IHazardMoment : IMoment
    {
        string BuoyText { get; }
        HazardType BuoyIcon { get; }
    }
}
