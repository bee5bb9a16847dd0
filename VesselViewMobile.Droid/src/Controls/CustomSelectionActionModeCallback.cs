using Android.Views;

namespace VesselViewMobile.Droid.Controls
{
    /// <summary>
    /// Selection bar of a selectable ExtendedLabel: the bar is shown with the system's items
    /// (Copy, Select all) and the system handles a tapped item.
    /// </summary>
    public class CustomSelectionActionModeCallback : Java.Lang.Object, ActionMode.ICallback
    {
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            return false;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
        }
    }
}
