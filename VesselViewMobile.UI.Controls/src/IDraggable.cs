namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// A list item the drag-and-drop list may move; items that are not IDraggable can always be
    /// dragged.
    /// </summary>
    public interface IDraggable
    {
        bool CanBeDragged { get; }
    }
}
