/*
 * A moment holding a photo, with its tags as one string.
 */
namespace GenericDataAccess.Moments
{
    public interface IPhotoMoment : IMoment
    {
        string Tags { get; }
    }
}
