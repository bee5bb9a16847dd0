/*
 * Attaches a DragListener to every Android view built for a view cell, passing the cell's binding
 * context as IDraggable, which is null when that context doesn't implement it.
 */
using Android.Content;
using Android.Views;
using VesselViewMobile.Droid.Controls.Listeners;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace VesselViewMobile.Droid.Controls
{
    public class DragDropViewCellRenderer : ViewCellRenderer
    {
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);
            cell.SetOnDragListener(new DragListener(cell, item.BindingContext as IDraggable));
            return cell;
        }
    }
}
