/*
 * Carries the dragged row view and its bound item as a drag's local state for DragListener.
 */
using Android.Views;

namespace VesselViewMobile.Droid.Controls.Listeners
{
    public class DragState : Java.Lang.Object
    {
        public DragState(View view, object item)
        {
            View = view;
            Item = item;
        }

        public object Item { get; }
        public View View { get; }
    }
}
