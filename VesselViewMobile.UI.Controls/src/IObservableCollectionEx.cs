namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// A collection whose items can be moved without knowing their type.
    /// </summary>
    public interface IObservableCollectionEx
    {
        void Move(int oldIndex, int newIndex);
    }
}
