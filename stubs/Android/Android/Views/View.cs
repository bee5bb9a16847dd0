// Stand-in for Android.Views (Mono.Android: View, ViewGroup, drag events, action modes): the view
// tree's plain state (ids, parents, bounds, alpha, visibility, listeners). Drawing, touch and the
// system's drag dispatch are the renderer's business and are not rebuilt.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum DragAction
    {
        Started = 1,
        Location = 2,
        Drop = 3,
        Ended = 4,
        Entered = 5,
        Exited = 6,
    }

    [Flags]
    public enum DragFlags
    {
        Opaque = 512,
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        IOnDragListener _onDragListener;
        ViewStates _visibility;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnDragListener
        {
            bool OnDrag(View v, DragEvent e);
        }

        /// <summary>Draws the picture of a dragged view under the finger.</summary>
        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view)
            {
                View = view;
            }

            public View View { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                V = v;
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public View V { get; }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }

        public Context Context { get; }

        public virtual int Id { get; set; } = NoId;

        public IViewParent Parent { get; internal set; }

        public float Alpha { get; set; } = 1f;

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public bool DefaultFocusHighlightEnabled { get; set; } = true;

        /// <summary>The drawable resource id set as background (0 for none).</summary>
        public int BackgroundResource { get; private set; }

        public Android.Graphics.Color? BackgroundColor { get; private set; }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public ViewStates Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility == value)
                    return;
                _visibility = value;
                DispatchVisibilityChanged(this, value);
            }
        }

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
            BackgroundColor = null;
        }

        public virtual void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundColor = color;
            BackgroundResource = 0;
        }

        public void SetOnDragListener(IOnDragListener l) => _onDragListener = l;

        /// <summary>Hands a drag event to the view's listener, as the system does during a drag.</summary>
        public virtual bool DispatchDragEvent(DragEvent e) => _onDragListener != null && _onDragListener.OnDrag(this, e);

        /// <summary>Starts a drag with the view's picture; the system then sends the drag events.</summary>
        public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags) => true;

        /// <summary>
        /// In this stub StartDragAndDrop only returns true and no drag events follow, while on
        /// Android the system then dispatches the drag events (Started, Location, Drop, Ended and
        /// the others) to the views' drag listeners.
        /// </summary>
        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags) => StartDragAndDrop(data, shadowBuilder, myLocalState, flags);

        /// <summary>Places the view; a change of bounds raises LayoutChange.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldLeft = Left, oldTop = Top, oldRight = Right, oldBottom = Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            if (r - l != oldRight - oldLeft || b - t != oldBottom - oldTop)
                OnSizeChanged(r - l, b - t, oldRight - oldLeft, oldBottom - oldTop);
            IsLayoutRequested = false;
            OnLayout(oldLeft != l || oldTop != t || oldRight != r || oldBottom != b, l, t, r, b);
            if (oldLeft != l || oldTop != t || oldRight != r || oldBottom != b)
                LayoutChange?.Invoke(this, new LayoutChangeEventArgs(this, l, t, r, b, oldLeft, oldTop, oldRight, oldBottom));
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
        }

        internal virtual void DispatchVisibilityChanged(View changedView, ViewStates visibility) => OnVisibilityChanged(changedView, visibility);

        internal virtual void DispatchAttachedToWindow() => OnAttachedToWindow();

        internal virtual void DispatchDetachedFromWindow() => OnDetachedFromWindow();
    }

    /// <summary>A view that holds other views.</summary>
    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        IViewParent IViewParent.Parent => Parent;

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public virtual void AddView(View child)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            _children.Add(child);
            // Unlike Android's addView, adding a child here neither requests a layout nor calls
            // the child's OnAttachedToWindow.
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view))
            {
                view.Parent = null;
                // Detaching runs here on every removal, even for a view that was never attached,
                // while Android detaches only the views of an attached window.
                view.DispatchDetachedFromWindow();
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToArray())
                RemoveView(child);
        }

        internal override void DispatchVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.DispatchVisibilityChanged(changedView, visibility);
            foreach (var child in _children.ToArray())
                child.DispatchVisibilityChanged(changedView, visibility);
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children.ToArray())
                child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }
    }

    /// <summary>One event of a drag: what happened, where, and the local state the drag started with.</summary>
    public class DragEvent : Java.Lang.Object
    {
        readonly float _x;
        readonly float _y;

        public DragEvent(DragAction action, float x, float y, Java.Lang.Object localState)
        {
            Action = action;
            _x = x;
            _y = y;
            LocalState = localState;
        }

        public DragAction Action { get; }

        public Java.Lang.Object LocalState { get; }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public interface IMenu
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    /// <summary>The contextual bar shown while text is selected (Copy, Select all...).</summary>
    public abstract class ActionMode : Java.Lang.Object
    {
        public interface ICallback
        {
            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);

            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            void OnDestroyActionMode(ActionMode mode);
        }
    }
}
