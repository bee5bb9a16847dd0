/*
 * Handles drag-and-drop reordering for rows of Android ListViews, with one listener per row view.
 * The dragged row's view and bound item arrive as a DragState in each event's LocalState. Started
 * subscribes the row to a MessagingCenter message. During Location, a row that becomes the drop
 * target sends that message so other rows clear their highlight, and the list auto-scrolls near
 * its edges. Drop moves the item between the collections found in
 * DragDropListViewRenderer.ListMap, keyed by each ListView's Id. Ended restores the row and
 * unsubscribes it.
 */
using System;
using Android.Views;
using Android.Widget;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using static Android.Views.DragAction;
using View = Android.Views.View;
using ListView = Android.Widget.ListView;

namespace VesselViewMobile.Droid.Controls.Listeners
{
    public class DragListener : Java.Lang.Object, View.IOnDragListener
    {
        readonly IDraggable _associatedItem;
        View _associatedView;
        /// <summary>
        /// These two fields are static and so shared by every row's listener; _isScrolling is set
        /// once a Location event has asked for an auto-scroll.
        /// </summary>
        private static bool _isScrolling;
        private static int _scrollBy;
        private bool _isDropTarget;

        public DragListener(View view, IDraggable draggableObject)
        {
            // Alpha is reset to fully opaque only while no auto-scroll is running.
            if (!_isScrolling)
            {
                view.Alpha = 1;
            }

            _associatedItem = draggableObject;
            _associatedView = view;

            _isDropTarget = false;
        }

        public bool OnDrag(View v, DragEvent e)
        {
            switch (e.Action)
            {
                case Drop:
                {
                    v.SetBackgroundResource(0);

                    var state = (DragState)e.LocalState;
                    var draggedView = state.View;
                    var draggedItem = state.Item;

                    // The drop is ignored when the dragged item or this row's item reports it
                    // cannot be dragged.
                    if (draggedItem is IDraggable draggable && _associatedItem != null &&
                        (!draggable.CanBeDragged || !_associatedItem.CanBeDragged))
                        break;

                    // The row's grandparent is taken to be its ListView.
                    var listView = (ListView)v.Parent.Parent;
                    // A null parent casts to null, so the target list is used as the source.
                    var sourceView = (ListView)draggedView.Parent ?? listView;
                    var initialPosition = sourceView.GetPositionForView(draggedView);
                    var threatenedPosition = listView.GetPositionForView(_associatedView);

                    if (DragDropListViewRenderer.ListMap.ContainsKey(sourceView.Id.ToString()))
                    {
                        if (DragDropListViewRenderer.ListMap.ContainsKey(listView.Id.ToString()))
                        {
                            var from = DragDropListViewRenderer.ListMap[sourceView.Id.ToString()];
                            var to = DragDropListViewRenderer.ListMap[listView.Id.ToString()];

                            // Dropping a row back onto its own position in the same list changes
                            // nothing.
                            if (!sourceView.Equals(listView) || initialPosition != threatenedPosition)
                            {
                                if (from.Contains(draggedItem))
                                {
                                    // Same-list drops pick a side from the drop Y, since removal
                                    // shifts later rows up by one. Example: item 2 dropped on the
                                    // upper half of row 5 becomes 4, and inserting at 4 lands just
                                    // before the old row 5. Dropped on the lower half it stays 5
                                    // and lands after it.
                                    if (sourceView.Equals(listView) && initialPosition < threatenedPosition &&
                                        e.GetY() <= (v.Bottom / 2d))
                                        threatenedPosition--;
                                    else if (sourceView.Equals(listView) && initialPosition > threatenedPosition &&
                                             e.GetY() >= (v.Bottom / 2d))
                                        threatenedPosition++;

                                    from.Remove(draggedItem);
                                    // A -1 position, meaning the view is not in the list, inserts
                                    // at the head.
                                    if (threatenedPosition < 0)
                                        threatenedPosition = 0;
                                    to.Insert(threatenedPosition, draggedItem);
                                }
                            }

                        }
                    }

                    _isDropTarget = false;
                }
                    break;
                case Ended:
                {
                    // For a non-draggable item this row is left as it is.
                    if (((DragState)e.LocalState).Item is IDraggable draggable && !draggable.CanBeDragged)
                        break;

                    v.Alpha = 1;
                    _isDropTarget = false;
                    v.SetBackgroundResource(0);
                    _isScrolling = false;
                    // Removes the subscription made in Started.
                    MessagingCenter.Unsubscribe<DragListener>(_associatedView, "NewDropTargetTrigger");
                }
                    break;
                case Location:
                {
                    var viewHeight = v.Bottom;
                    var locationY = e.GetY();

                    var state = (DragState)e.LocalState;
                    var draggedView = state.View;
                    var draggedItem = state.Item as IDraggable;

                    if (!(draggedItem is null) && !draggedItem.CanBeDragged)
                        break;

                    // Rows holding non-draggable items clear highlights on other rows but never
                    // become drop targets themselves.
                    if (this._associatedItem != null && !this._associatedItem.CanBeDragged)
                    {
                        MessagingCenter.Send(this, "NewDropTargetTrigger");
                        break;
                    }

                    var listView = (ListView)v.Parent.Parent;
                    var itemPosition = listView.GetPositionForView(draggedView);
                    var targetPosition = listView.GetPositionForView(this._associatedView);

                    // Estimates Y within the list. Example: target 7, first visible 3, row height
                    // 100 and touch Y 40 give (7-3-1)*100+40 = 340.
                    var yOnScreen = ((targetPosition - listView.FirstVisiblePosition - 1) * viewHeight) + e.GetY();
                    ScrollUpdate(yOnScreen);

                    // Hovering over the dragged row's own position only scrolls.
                    if (itemPosition == targetPosition)
                        break;

                    if (targetPosition < itemPosition)
                    {
                        // A row above the dragged item becomes the target from its upper half, and
                        // a row below it from its lower half. The message is sent before
                        // _isDropTarget is set, so this row's own handler finds it false and keeps
                        // the highlight.
                        if (!(locationY <= viewHeight / 2d) || _isDropTarget)
                            break;
                        
                        MessagingCenter.Send(this, "NewDropTargetTrigger");

                        _isDropTarget = true;
                        v.SetBackgroundResource(Resource.Drawable.abc_list_selector_disabled_holo_light);
                    }
                    else
                    {
                        if (!(locationY >= viewHeight / 2d) || _isDropTarget)
                            break;
                        
                        MessagingCenter.Send(this, "NewDropTargetTrigger");

                        _isDropTarget = true;
                        v.SetBackgroundResource(Resource.Drawable.abc_list_selector_disabled_holo_dark);
                    }
                }
                    break;
                case Started:
                {
                    // Each row subscribes with its view as the key, and the handler clears the
                    // highlight only if this row is the current target.
                    MessagingCenter.Subscribe<DragListener>(_associatedView, "NewDropTargetTrigger", (listener) =>
                    {
                        if (!_isDropTarget)
                            return;

                        _isDropTarget = false;
                        v.SetBackgroundResource(0);
                    });

                    var state = (DragState)e.LocalState;
                    var draggedView = state.View;
                    var draggedItem = state.Item as IDraggable;

                    // On Android, returning false here means this view receives no further events
                    // for this drag. The subscription has already been made by this point.
                    if (draggedItem != null && !draggedItem.CanBeDragged)
                        return false;

                    var sourceView = (ListView)draggedView.Parent;
                    var targetView = (ListView)v.Parent.Parent;
                    // Only the row at the dragged item's own position in the same list is dimmed,
                    // and Ended restores it.
                    if (!sourceView.Equals(targetView))
                        break;
                    var draggingPosition = sourceView.GetPositionForView(draggedView);
                    var initPosition = targetView.GetPositionForView(_associatedView);

                    if (draggingPosition != initPosition)
                        break;
                    v.Alpha = .01f;
                }
                    break;
                // Any other drag action throws.
                default:
                    throw new System.ArgumentOutOfRangeException();
                case Entered:
                case Exited:
                    return true;
            }

            return true;
        }

        protected override void Dispose (bool disposing)
        {
            // Drops the reference to the row view, which ScrollUpdate relies on.
            _associatedView = null;
            base.Dispose (disposing);
        }

        private void ScrollUpdate(float y)
        {
            var lv = (ListView) _associatedView.Parent.Parent;
            var viewHeight = lv.Height;
            // The top and bottom thirds of the list act as scroll zones.
            var trigger = viewHeight / 3;
            var scrollY = (int)y;
            _scrollBy = 0;

            if (scrollY < trigger)
                _scrollBy = -(trigger - scrollY);
            else if (scrollY > (viewHeight - trigger))
                _scrollBy = scrollY - (viewHeight - trigger);
            if (_scrollBy == 0)
            {
                _isScrolling = false;
                return;
            }

            // Speed grows with the square of the depth into a zone. Example: height 900 gives a
            // trigger of 300, so y=100 gives -200, then (200/7)^2/30 ≈ 27.2, truncated to 27 and
            // negated to -27.
            _scrollBy = (int)(Math.Pow(_scrollBy / 7d, 2) / (trigger / 10d)) * (_scrollBy < 0 ? -1 : 1);
            // The first event in a zone only sets the flag, and scrolling begins from the next
            // event.
            if (_isScrolling)
                lv.SmoothScrollBy(_scrollBy, 0);
            _isScrolling = true;
        }
    }
}
