/*
 * Bridges a Xamarin.Forms SvgImage element to a native Android SVG view, with the renderer itself
 * serving as the native view. Assigning Element through SetElement first unsubscribes from the old
 * element. It then creates the tracker, copies the element's settings onto the view in CreateSvg
 * and subscribes to PropertyChanged, so later changes are pushed one property at a time. Click
 * wiring follows the element's InputTransparent, IsEnabled and HasClickEvent state, and
 * isEventAttached keeps OnClick from being subscribed twice. Whenever the Svg is set, the element
 * is first given the SVG's measured bounds through SetInnerSize.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using XamSvg.Shared.Utils;
using XamSvg.XamForms.Droid;
using Math = System.Math;
using View = Android.Views.View;

namespace XamSvg.XamForms.Droid
{
    public sealed class SvgImageRenderer : SvgImageView, IVisualElementRenderer, IRegisterable, IEffectControlProvider
    {
        /// <summary>
        /// Records whether OnClick is currently subscribed to Click, so repeated attach or detach
        /// calls stay balanced.
        /// </summary>
        private bool isEventAttached;
        private readonly ILogger logger;

  

        private SvgImage element;
        private VisualElementTracker visualElementTracker;
  

        public SvgImageRenderer(Context context) : base(context)
        {
            Setup.InitSvgLib();
            // Falls back to the library's native logger when no ILogger is registered with the
            // DependencyService; the same logger is handed to the base view.
            logger = DependencyService.Get<ILogger>() ?? Config.NativeLogger;
            Logger = logger;
            logger.Trace(() => "Svg renderer created");
        }

        /// <summary>
        /// Initializes the SVG library and turns on the experimental fast renderers flag in
        /// Xamarin.Forms.
        /// </summary>
        public static void InitializeForms()
        {
            Setup.InitSvgLib();
            global::Xamarin.Forms.Forms.SetFlags("FastRenderers_Experimental");
        }

        protected override void OnAttachedToWindow()
        {
            // Click wiring is re-evaluated on every attach to the window, because the element's
            // state may have changed while the view was detached.
            SetupClick();

            base.OnAttachedToWindow();
        }

        private void SetupClick()
        {
            // Clicks are wired only when an element exists, is enabled, is not input-transparent
            // and reports HasClickEvent. For example, setting IsEnabled to false while the handler
            // is attached detaches it, and setting it back to true reattaches it.
            var attach = element != null && !element.InputTransparent && element.IsEnabled && element.HasClickEvent;
            if (isEventAttached && !attach)
            {
                DetachClick();
                return;
            }

            if (!isEventAttached && attach)
            {
                AttachClick();
            }
        }

        private void AttachClick()
        {
            if (!isEventAttached)
            {
                isEventAttached = true;
                Click += OnClick;
            }
        }

        private void DetachClick()
        {
            if (isEventAttached)
            {
                Click -= OnClick;
                isEventAttached = false;
            }
        }

        private void OnClick(object sender, EventArgs args)
        {
            // The element can be cleared before the handler is detached, so the call is
            // null-conditional.
            Element?.FireClicked();
        }

        #region IVisualElementRenderer

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        VisualElement IVisualElementRenderer.Element => Element;
        VisualElementTracker IVisualElementRenderer.Tracker => visualElementTracker;
        public View View => this;
        /// <summary>
        /// There is no container view, because the renderer is itself the native control.
        /// </summary>
        public ViewGroup ViewGroup => null;

        private SvgImage Element
        {
            get { return element; }
            set
            {
                // Reassigning the same element does nothing, so the view does not resubscribe or
                // reload the SVG.
                if (element == value)
                {
                    return;
                }

                var oldElement = element;
                element = value;

                OnElementChanged(new ElementChangedEventArgs<SvgImage>(oldElement, element));
            }
        }

        SizeRequest IVisualElementRenderer.GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // Measures with the raw Android constraint values and reports the measured pixel size
            // as the Forms size request.
            Measure(widthConstraint, heightConstraint);
            return new SizeRequest(new Xamarin.Forms.Size(MeasuredWidth, MeasuredHeight));
        }

        void IVisualElementRenderer.SetElement(VisualElement el)
        {
            var newElement = el as SvgImage;
            if (newElement == null)
            {
                throw new ArgumentException("Element must be of type SvgImage");
            }

            Element = newElement;
        }

        void IVisualElementRenderer.SetLabelFor(int? id)
        {
            // Captures the view's original LabelFor only once, so that passing null later restores
            // it.
            if (defaultLabelFor == null)
            {
                defaultLabelFor = LabelFor;
            }

            LabelFor = (int)(id ?? defaultLabelFor);
        }

        void IVisualElementRenderer.UpdateLayout()
        {
            visualElementTracker?.UpdateLayout();
        }

        public override Boolean OnTouchEvent(MotionEvent e)
        {
            return base.OnTouchEvent(e);
        }

        event EventHandler<View.LayoutChangeEventArgs> IVisualElementRenderer.LayoutChange
        {
            add { LayoutChange += value; }
            remove { LayoutChange -= value; }


        }
        /// <summary>
        /// Hands this view to platform effects as their control, with a null container; effects
        /// that are not PlatformEffect are ignored.
        /// </summary>
        private class MyEffectControlProvider : IEffectControlProvider
        {
            private readonly View control;
            private readonly ViewGroup container;

            public MyEffectControlProvider(View control, ViewGroup container = null)
            {
                this.control = control;
                this.container = container;
            }

            public void RegisterEffect(Effect effect)
            {
                if (effect is PlatformEffect platformEffect)
                {
                    platformEffect.SetControl(control);
                    platformEffect.SetContainer(container);
                }
            }
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            // A new provider is built on each call, since it only holds the view reference.
            new MyEffectControlProvider(this).RegisterEffect(effect);
        }

        private void OnElementChanged(ElementChangedEventArgs<SvgImage> e)
        {
            logger.Trace(() => $"Svg{e.NewElement?.ImageIndex} renderer Element Changed hasNew:{e.NewElement != null} hasOld:{e.OldElement != null}");

            // Listeners are notified before any rewiring, so they see the change before the new
            // SVG is loaded.
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
            if (e.OldElement != null)
            {
                DetachClick();
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
                if (e.NewElement == null)
                {
                    // When the element is removed with no replacement, its inner size is reset to
                    // zero.
                    e.OldElement.SetInnerSize(Xamarin.Forms.Size.Zero);
                }
            }

            if (e.NewElement != null)
            {
                this.EnsureId();
                if (visualElementTracker == null)
                {
                    // The tracker is created once and kept across element swaps; Dispose releases
                    // it.
                    visualElementTracker = new VisualElementTracker(this);
                }

                // The initial state is copied before subscribing, so the copy itself does not
                // trigger property handlers here.
                CreateSvg();
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
            }

            EffectUtilities.RegisterEffectControlProvider(this, e.OldElement, e.NewElement);
        }

        private Int32? defaultLabelFor;

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ElementPropertyChanged?.Invoke(this, e);
            // A VisibleSize change is only logged; the view itself is not updated.
            if (e.PropertyName == SvgImage.VisibleSizeProperty.PropertyName)
            {
                logger.Trace(() => $"VisibleSize changed, w={element.VisibleSize.Width}, h={element.VisibleSize.Height}, name={element.Svg}");
            }
            else if (e.PropertyName == SvgImage.SvgProperty.PropertyName)
            {
                logger.Trace(() => $"svg changed, w={element.Width}, h={element.Height}, name={element.Svg}");
                // Follows the same order as CreateSvg: the element's inner size is measured and
                // invalidated before the view receives the new Svg.
                SetInnerSize(element.Svg);
                element.InvalidateSize();
                Svg = element.Svg;
            }
            else if (e.PropertyName == SvgImage.ColorMappingProperty.PropertyName)
            {
                ColorMapping = element.ColorMapping;
            }
            else if (e.PropertyName == SvgImage.ColorMappingSelectedProperty.PropertyName)
            {
                ColorMappingSelected = element.ColorMappingSelected;
            }
            else if (e.PropertyName == SvgImage.InputTransparentProperty.PropertyName || e.PropertyName == SvgImage.IsEnabledProperty.PropertyName || e.PropertyName == SvgImage.HasClickEventProperty.PropertyName)
            {
                SetupClick();
            }
            else if (e.PropertyName == SvgImage.FillModeProperty.PropertyName)
            {
                FillMode = element.FillMode;
            }
            else if (e.PropertyName == SvgImage.IsSelectedProperty.PropertyName)
            {
                Selected = element.IsSelected;
            }
            else if (e.PropertyName == SvgImage.IsHighlightEnabledProperty.PropertyName)
            {
                IsHighlightOnPressedEnabled = element.IsHighlightEnabled;
                // Highlight, selection-enabled and viewport changes force a redraw, because they
                // affect how the drawing is rendered.
                Invalidate();
            }
            else if (e.PropertyName == SvgImage.IsSelectionEnabledProperty.PropertyName)
            {
                IsSelectionEnabled = element.IsSelectionEnabled;
                Invalidate();
            }
            else if (e.PropertyName == SvgImage.ViewportTransformProperty.PropertyName)
            {
                ViewportTransform = element.ViewportTransform;
                Invalidate();
            }
            else if (e.PropertyName == SvgImage.IsLoadAsyncProperty.PropertyName)
            {
                IsLoadAsync = element.IsLoadAsync;
            }
            else if (e.PropertyName == "AutomationId")
            {
                ContentDescription = element.AutomationId;
            }
        }

        private void CreateSvg()
        {
            logger.Trace(() => $"Loading svg: {element.Svg}");
            // The SVG string is assigned only after the mapping, fill, viewport, selection and
            // load settings are copied, and the click wiring is evaluated last.
            ContentDescription = element.AutomationId;
            ColorMapping = element.ColorMapping;
            ColorMappingSelected = element.ColorMappingSelected;
            Selected = element.IsSelected;
            FillMode = element.FillMode;
            ViewportTransform = element.ViewportTransform;
            IsLoadAsync = element.IsLoadAsync;
            IsHighlightOnPressedEnabled = element.IsHighlightEnabled;
            IsSelectionEnabled = element.IsSelectionEnabled;
            SetInnerSize(element.Svg);
            element.InvalidateSize();
            Svg = element.Svg;
            SetupClick();
        }


        private void SetInnerSize(string svg, CancellationToken cancel = default)
        {
            // Measures the SVG's bounds with zero width and height and PreserveAspectFit, then
            // stores them as the element's inner size.
            var size = SvgFactory.GetBounds(Context, svg, 0, 0, SvgFillMode.PreserveAspectFit, cancel);
            element.SetInnerSize(new Xamarin.Forms.Size(size.Width, size.Height));
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes the click handler and the element handler before the tracker is
                // disposed, so no callbacks keep reaching a disposed view.
                DetachClick();
                if (element != null)
                {
                    element.PropertyChanged -= OnElementPropertyChanged;
                }

                visualElementTracker?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
