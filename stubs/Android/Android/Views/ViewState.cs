// Stand-in for the Android.Views members custom views (XamSvg.Droid, XamSvg.XamForms.Droid) use:
// measuring, size changes, pressed/selected/enabled state, padding, layout direction, gravity, clicks
// and touch, and the drawables a view shows. Drawing is the renderer's business and is not rebuilt.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Xamarin.Forms.Platform.Android;

namespace Android.Views
{
    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1 << 30,
        AtMost = unchecked((int)(2u << 30)),
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
        Inherit = 2,
        Locale = 3,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        HorizontalGravityMask = 7,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        VerticalGravityMask = 112,
        RelativeLayoutDirection = 0x800000,
        Start = RelativeLayoutDirection | Left,
        End = RelativeLayoutDirection | Right,
    }

    public static class Gravity
    {
        /// <summary>Turns Start and End into Left or Right for the layout direction.</summary>
        public static GravityFlags GetAbsoluteGravity(GravityFlags gravity, LayoutDirection layoutDirection)
        {
            if ((gravity & GravityFlags.RelativeLayoutDirection) == 0)
                return gravity;
            bool rtl = layoutDirection == LayoutDirection.Rtl;
            if ((gravity & GravityFlags.Start) == GravityFlags.Start)
                gravity = (gravity & ~GravityFlags.Start) | (rtl ? GravityFlags.Right : GravityFlags.Left);
            else if ((gravity & GravityFlags.End) == GravityFlags.End)
                gravity = (gravity & ~GravityFlags.End) | (rtl ? GravityFlags.Left : GravityFlags.Right);
            return gravity & ~GravityFlags.RelativeLayoutDirection;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    /// <summary>One touch event at a point of the view.</summary>
    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            X = x;
            Y = y;
        }

        public MotionEventActions Action { get; }

        public float X { get; }

        public float Y { get; }
    }

    public partial class View : Drawable.ICallback
    {
        /// <summary>A size and a mode packed in one int, as parents pass them to Measure.</summary>
        public static class MeasureSpec
        {
            const int ModeMask = 3 << 30;

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        /// <summary>Wraps an existing Java view: there is no context.</summary>
        protected View(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public event EventHandler Click;

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public bool IsLayoutRequested { get; private set; }

        public int PaddingStart { get; private set; }
        public int PaddingEnd { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingBottom { get; private set; }

        public LayerType LayerType { get; private set; }

        /// <summary>Views here are drawn by the CPU.</summary>
        public bool IsHardwareAccelerated => false;

        public bool IsLayoutDirectionResolved => true;

        public virtual LayoutDirection LayoutDirection { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public virtual bool Pressed { get; set; }

        public virtual bool Selected { get; set; }

        public virtual bool Activated { get; set; }

        /// <summary>-1: the view has no text baseline.</summary>
        public virtual int Baseline => -1;

        public string ContentDescription { get; set; }

        /// <summary>The id of the view this one labels, for accessibility.</summary>
        public int LabelFor { get; set; } = NoId;

        /// <summary>Asks the view for its size within the parent's specs (see MeasureSpec).</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>By default a view takes what the parent offers, 0 when unspecified.</summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(DefaultSize(widthMeasureSpec), DefaultSize(heightMeasureSpec));
        }

        static int DefaultSize(int measureSpec) => MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? 0 : MeasureSpec.GetSize(measureSpec);

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        /// <summary>Called by Layout when the width or height changes.</summary>
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>Asks for a new measure and layout pass; Layout clears it.</summary>
        public void RequestLayout() => IsLayoutRequested = true;

        /// <summary>Asks for a redraw; drawing is not rebuilt, so there is nothing to do.</summary>
        public void Invalidate()
        {
        }

        public void PostInvalidate() => Post(Invalidate);

        /// <summary>Runs the action on the main thread.</summary>
        public bool Post(Action action)
        {
            MainLooper.Post(action);
            return true;
        }

        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        /// <summary>The state ids (Android.Resource.Attribute) drawables of this view are shown in.</summary>
        public int[] GetDrawableState()
        {
            var states = new List<int>();
            if (Enabled)
                states.Add(Android.Resource.Attribute.StateEnabled);
            if (Pressed)
                states.Add(Android.Resource.Attribute.StatePressed);
            if (Selected)
                states.Add(Android.Resource.Attribute.StateSelected);
            if (Activated)
                states.Add(Android.Resource.Attribute.StateActivated);
            return states.ToArray();
        }

        /// <summary>Whether the drawable is one this view shows (none by default).</summary>
        protected virtual bool VerifyDrawable(Drawable who) => false;

        public virtual void InvalidateDrawable(Drawable drawable)
        {
            if (VerifyDrawable(drawable))
                Invalidate();
        }

        /// <summary>Drops the drawable's scheduled frames; nothing is scheduled here.</summary>
        public void UnscheduleDrawable(Drawable who)
        {
        }

        /// <summary>Raises Click; true when there was a listener.</summary>
        public bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        /// <summary>
        /// A clickable view (one with Click listeners) shows pressed while touched and clicks when
        /// the touch ends; a disabled view swallows the touch.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (Click == null)
                return false;
            if (!Enabled)
                return true;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    Pressed = true;
                    break;
                case MotionEventActions.Up:
                    bool wasPressed = Pressed;
                    Pressed = false;
                    if (wasPressed)
                        PerformClick();
                    break;
                case MotionEventActions.Cancel:
                    Pressed = false;
                    break;
            }
            return true;
        }
    }
}
