using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using VesselViewMobile.Droid.Controls.Listeners;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using ListView = Xamarin.Forms.ListView;

namespace VesselViewMobile.Droid.Controls
{
    /// <summary>
    /// A long press starts a drag, and the list itself accepts every drag event.
    /// </summary>
    public class DragDropListViewRenderer : ListViewRenderer, AdapterView.IOnItemLongClickListener, AView.IOnDragListener
    {
        /// <summary>
        /// Static and shared by all list renderers. It is keyed by the native view id as a string,
        /// and entries are removed in Dispose.
        /// </summary>
        internal static Dictionary<string, System.Collections.IList> ListMap = new Dictionary<string, System.Collections.IList>();

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Control.OnItemLongClickListener = this;
                Control.SetOnDragListener(this);

                // WARN: This might cause unexpected behavior if a hash code exists as an association
                // key in the Dictionary more than once. The list might then be mistakenly
                // identified.
                // Add a reference to the list to map - since we can't pass the list.
                Control.Id = Control.GetHashCode();
                // An existing entry for the same key is replaced. ItemsSource must
                // implement IList or the cast throws.
                ListMap[Control.Id.ToString()] = (System.Collections.IList)((ListView) Element).ItemsSource;
            }
        }

        public bool OnItemLongClick(AdapterView parent, AView view, int position, long id)
        {
            // The adapter row id is used directly as the index into ItemsSource.
            object obj = ((System.Collections.IList)((ListView)Element).ItemsSource)[(int)id];
            IDraggable draggable = obj as IDraggable;
            // Items that do not implement IDraggable can always be dragged. Returning false leaves
            // the long press unhandled.
            if (draggable != null && draggable.CanBeDragged == false)
            {
                return false;
            }

            var state = new DragState(view, obj);
            // The clip data is empty. The dragged item travels as local state in DragState.
            var data = ClipData.NewPlainText(string.Empty, string.Empty);
            var dragShadowBuilder = new AView.DragShadowBuilder(view);
            // StartDrag is deprecated from API 24, where StartDragAndDrop replaces it.
            if ((int)Build.VERSION.SdkInt >= 24) // Nougat
            {
                view.StartDragAndDrop(data, dragShadowBuilder, state, (int)DragFlags.Opaque);
            }
            else
            {
                view.StartDrag(data, dragShadowBuilder, state, 0);
            }



            return true;
        }

        public bool OnDrag(AView v, DragEvent e)
        {
            switch (e.Action)
            {
                case DragAction.Started:
                case DragAction.Entered:
                case DragAction.Location:
                case DragAction.Exited:
                case DragAction.Drop:
                case DragAction.Ended:
                    // Returning true on Started keeps this view receiving the remaining drag
                    // events. Any other action throws.
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null)
            {
                ListMap.Remove(Control.Id.ToString());
            }

            base.Dispose(disposing);
        }
    }
}
