/*
 * A moment recording a catch, with fish type and size.
 */
namespace GenericDataAccess.Moments
{
    public interface IFishMoment : IMoment
    {
        string FishType { get; }
        float FishSize { get; }
    }
}
