// Stand-in for Android.Widget (Mono.Android: TextView, AdapterView, ListView): the widgets' state
// as the app's renderers read and set it. Drawing and touch are not rebuilt.
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
            Paint = new TextPaint(PaintFlags.AntiAlias);
            Paint.TextSize = 14 * ScaledDensity;
        }

        float ScaledDensity => Context?.Resources.DisplayMetrics.ScaledDensity ?? 1f;

        public string Text { get; set; } = string.Empty;

        public TextPaint Paint { get; }

        public PaintFlags PaintFlags
        {
            get => Paint.Flags;
            set => Paint.Flags = value;
        }

        public Typeface Typeface
        {
            get => Paint.Typeface;
            set => Paint.SetTypeface(value);
        }

        /// <summary>Read in pixels; set in scaled pixels (sp), as Android does.</summary>
        public float TextSize
        {
            get => Paint.TextSize;
            set => SetTextSize(ComplexUnitType.Sp, value);
        }

        public void SetTextSize(ComplexUnitType unit, float size) => Paint.TextSize = TypedValue.ApplyDimension(unit, size, Context.Resources.DisplayMetrics);

        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public bool TextIsSelectable { get; private set; }

        public void SetTextIsSelectable(bool selectable) => TextIsSelectable = selectable;

        public ActionMode.ICallback CustomSelectionActionModeCallback { get; set; }
    }

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        protected AdapterView(Context context) : base(context)
        {
        }

        public interface IOnItemLongClickListener
        {
            bool OnItemLongClick(AdapterView parent, View view, int position, long id);
        }

        public IOnItemLongClickListener OnItemLongClickListener { get; set; }

        /// <summary>The adapter position of the first row shown.</summary>
        public int FirstVisiblePosition { get; protected set; }

        /// <summary>
        /// The position of the row holding the view (the view itself or one inside it), or
        /// InvalidPosition when it is not in a row of this list.
        /// </summary>
        public int GetPositionForView(View view)
        {
            var child = view;
            while (child != null && child.Parent != this)
                child = child.Parent as View;
            if (child == null)
                return InvalidPosition;
            return FirstVisiblePosition + IndexOfChild(child);
        }

        /// <summary>A long press on a row, as the system delivers it: the listener decides.</summary>
        public bool PerformItemLongClick(View view, int position, long id) => OnItemLongClickListener != null && OnItemLongClickListener.OnItemLongClick(this, view, position, id);
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        /// <summary>Pixels scrolled so far (positive is down).</summary>
        public int ScrollOffset { get; private set; }

        public void SmoothScrollBy(int distance, int duration) => ScrollOffset += distance;
    }
}
