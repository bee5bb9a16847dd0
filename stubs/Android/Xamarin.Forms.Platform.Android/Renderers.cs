// Stand-in for the Xamarin.Forms.Platform.Android renderer bases the app's renderers derive from:
// a renderer is an Android view that takes a Forms element (SetElement), makes the native control
// and follows the element's property changes. Measuring and drawing are not rebuilt.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AView = Android.Views.View;
using AListView = Android.Widget.ListView;
using AWebView = Android.Webkit.WebView;
using ATextView = Android.Widget.TextView;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ElementPropertyChanged?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                Element = null;
            }
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
                AddView(control);
        }

        /// <summary>The native control is made for the first element.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            base.OnElementChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                var control = Control;
                SetNativeControl(null);
                control.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Only the label's Text reaches the TextView, and only when the element or its TextProperty
    /// changes; the Xamarin.Forms LabelRenderer also applies font, colors, alignment and formatted
    /// text.
    /// </summary>
    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use LabelRenderer(Context) instead.")]
        public LabelRenderer() : base(Forms.Context)
        {
        }

        protected override ATextView CreateNativeControl() => new ATextView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text ?? string.Empty;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName)
                Control.Text = Element.Text ?? string.Empty;
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ListViewRenderer(Context) instead.")]
        public ListViewRenderer() : base(Forms.Context)
        {
        }

        /// <summary>
        /// The list is made with no adapter, so the Forms ListView's items never appear;
        /// Xamarin.Forms attaches an adapter that builds rows through the cell renderers.
        /// </summary>
        protected override AListView CreateNativeControl() => new AListView(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use WebViewRenderer(Context) instead.")]
        public WebViewRenderer() : base(Forms.Context)
        {
        }

        /// <summary>
        /// The WebView stays empty: the element's Source is never loaded, which the Xamarin.Forms
        /// renderer does.
        /// </summary>
        protected override AWebView CreateNativeControl() => new AWebView(Context);
    }

    /// <summary>
    /// Draws nothing, unlike the Xamarin.Forms BoxRenderer, which paints the BoxView's color.
    /// </summary>
    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        public BoxRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use BoxRenderer(Context) instead.")]
        public BoxRenderer() : base(Forms.Context)
        {
        }
    }

    /// <summary>Makes the Android row view of a list cell.</summary>
    public class CellRenderer
    {
        protected Cell Cell { get; set; }

        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            Cell = item;
            return GetCellCore(item, convertView, parent, context);
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => new CellContainer(context);
    }

    /// <summary>A ViewCell's row: a recycled row is kept, else a new one is made.</summary>
    public class ViewCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            // A recycled row comes back untouched and a new one stays empty, whereas Xamarin.Forms
            // updates the container with the new cell and renders the ViewCell's View into it.
            if (convertView is CellContainer container)
                return container;
            return new CellContainer(context);
        }
    }

    /// <summary>The row view that holds a cell's content.</summary>
    class CellContainer : ViewGroup
    {
        public CellContainer(Context context) : base(context)
        {
        }
    }

    public static class FontExtensions
    {
        /// <summary>
        /// The Android face for a Forms font: a family naming a font file ("file.ttf#Name") is
        /// loaded from the assets; anything else is the default face.
        /// </summary>
        public static global::Android.Graphics.Typeface ToTypeface(this Font self)
        {
            // FontAttributes are ignored, so bold and italic are lost, unlike the Xamarin.Forms
            // extension.
            var family = self.FontFamily;
            if (!string.IsNullOrEmpty(family))
            {
                var file = family.Split('#')[0];
                try
                {
                    return global::Android.Graphics.Typeface.CreateFromAsset(Forms.Context?.Assets, file);
                }
                catch (Java.Lang.RuntimeException)
                {
                }
            }
            return global::Android.Graphics.Typeface.Default;
        }
    }
}
