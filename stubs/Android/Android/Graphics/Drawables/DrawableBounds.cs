// Stand-in for the Android.Graphics.Drawables.Drawable members custom drawables (XamSvg.Droid) use: bounds,
// state, intrinsic size and the callback to the view that shows the drawable. Drawing is the
// renderer's business.
using System;
using System.Linq;
using Android.Runtime;
using Android.Views;

namespace Android.Graphics.Drawables
{
    public partial class Drawable
    {
        /// <summary>Who is told when the drawable needs redrawing (the view that shows it).</summary>
        public interface ICallback
        {
            void InvalidateDrawable(Drawable who);
        }

        ICallback callback;
        int[] state = new int[0];

        public Drawable()
        {
        }

        protected Drawable(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public Rect Bounds { get; } = new Rect();

        public LayoutDirection LayoutDirection { get; private set; }

        public virtual bool AutoMirrored { get; set; }

        public virtual bool IsStateful => false;

        /// <summary>A PixelFormat value; -3 is Translucent.</summary>
        public virtual int Opacity => -3;

        /// <summary>-1 means no intrinsic size.</summary>
        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public virtual void Draw(Canvas canvas)
        {
        }

        /// <summary>A change of bounds calls OnBoundsChange.</summary>
        public virtual void SetBounds(int left, int top, int right, int bottom)
        {
            if (Bounds.Left == left && Bounds.Top == top && Bounds.Right == right && Bounds.Bottom == bottom)
                return;
            Bounds.Set(left, top, right, bottom);
            OnBoundsChange(Bounds);
        }

        protected virtual void OnBoundsChange(Rect bounds)
        {
        }

        /// <summary>A different state set calls OnStateChange; true when the look changed.</summary>
        public bool SetState(int[] stateSet)
        {
            stateSet = stateSet ?? new int[0];
            if (state.SequenceEqual(stateSet))
                return false;
            state = stateSet;
            return OnStateChange(stateSet);
        }

        protected virtual bool OnStateChange(int[] state) => false;

        /// <summary>No padding unless a drawable says otherwise; the rect gets zeros.</summary>
        public virtual bool GetPadding(Rect padding)
        {
            padding.Set(0, 0, 0, 0);
            return false;
        }

        public virtual void SetAlpha(int alpha)
        {
        }

        public virtual void SetColorFilter(ColorFilter colorFilter)
        {
        }

        public bool SetLayoutDirection(LayoutDirection layoutDirection)
        {
            if (LayoutDirection == layoutDirection)
                return false;
            LayoutDirection = layoutDirection;
            return true;
        }

        public void SetCallback(ICallback cb) => callback = cb;

        public void InvalidateSelf() => callback?.InvalidateDrawable(this);
    }
}
