/*
 * Shows an SVG image, given as markup text or a raw resource id, as an Android view with separate
 * drawables for the normal, selected and disabled states. Changing the source, a color mapping or
 * the viewport transform goes through FinishInit. FinishInit cancels the previous load and
 * disposes the old drawables, then builds the new ones through SvgFactory, either on the calling
 * thread or in a Task.Run task. The result is installed on the main looper, and a token check
 * makes a superseded load drop its result. OnMeasure sizes the view from the drawable's intrinsic
 * aspect ratio and the fill mode. ConfigureBounds places every drawable inside the padded area
 * using Gravity, and OnDraw picks the drawable for the current pressed, selected or enabled state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using Color = Android.Graphics.Color;
using Size = System.Drawing.Size;

namespace XamSvg
{
	/// <summary>
	/// Register exposes the class to Java under this name, which is the name layout XML uses to
	/// inflate it.
	/// </summary>
	[Android.Runtime.Register("xamsvg.SvgImageView")]
	[System.ComponentModel.DesignTimeVisible(true)]
	public class SvgImageView
		: View, IComponent
	{
		/// <summary>
		/// Chooses which of the three drawables OnDraw paints. Unknown is the default value of
		/// currentSvgState before the first draw, so any state computed before then counts as a
		/// change.
		/// </summary>
		private enum ImageState
		{
			Unknown,
			Normal,
			Disabled,
			Selected,
		}

		/// <summary>
		/// Fallback markup that LoadDrawables renders when the requested image gives no drawable
		/// and the load was not cancelled. It is built with no context and no color mapper, but
		/// with the current fillMode and viewportTransform.
		/// </summary>
		private const string ErrorSvg = "string:\r<svg viewBox=\"0 0 16.002 16.002\">\r\n\t<path fill=\"#ff0002\" d=\"m8 0c-3.1461-.043511-6.1794 1.9794-7.3713 4.887-1.2444 2.8567-.60001 6.4054 1.5804 8.6341 2.0982 2.2587 5.5554 3.0825 8.4502 2.0285 3.001-1.0192 5.2127-3.9676 5.3313-7.1378.199-3.0815-1.588-6.1609-4.348-7.5366-1.122-.57663-2.3819-.87752-3.643-.8756z\"/>\r\n\t<path fill=\"#fff\" d=\"m12.99 10.677c-.772.771-1.543 1.542-2.315 2.313-.8913-.892-1.7827-1.784-2.674-2.676-.8917.892-1.7833 1.784-2.675 2.676-.7713-.771-1.5427-1.542-2.314-2.313.892-.8927 1.784-1.7853 2.676-2.678-.892-.8913-1.784-1.7827-2.676-2.674.7713-.771 1.5427-1.542 2.314-2.313.8917.8913 1.7833 1.7827 2.675 2.674l2.674-2.674c.77167.771 1.5433 1.542 2.315 2.313l-2.676 2.674c.892.89267 1.784 1.7853 2.676 2.678z\"/>\r\n\t<g>\r\n\t\t<path d=\"m4.0446 3.962.35742-.03125c.016927.14323.056315.26074.11816.35254.061848.091797.15788.16602.28809.22266.13021.056641.27669.084961.43945.084961.14453 3e-7.27213-.021484.38281-.064453.1106-.043.1929-.1019.247-.1768.054-.0748.081-.1565.081-.2451 0-.0898-.026-.1683-.0781-.2353-.0521-.0671-.138-.1234-.2578-.169-.0768-.0299-.2467-.0765-.5098-.1396-.263-.0632-.4472-.1227-.5527-.1787-.1367-.0716-.2386-.1605-.3057-.2666-.067-.1062-.1005-.225-.1005-.3565 0-.1445.041-.2796.123-.4053.082-.1256.2018-.221.3594-.2861.15755-.065101.33268-.097653.52539-.097656.21224.0000029.39941.034183.56152.10254.16211.068362.28678.16895.37402.30176.087237.13281.13411.28321.14062.45117l-.3632.0274c-.0196-.181-.0857-.3177-.1983-.4102-.1126-.0924-.279-.1387-.499-.1387-.2292 0-.3962.042-.501.126s-.1572.1852-.1572.3037c-7e-7.10287.037109.1875.11133.25391.072916.066408.26335.13444.57129.2041.30794.069663.5192.13054.63379.18262.16666.076824.28971.17415.36914.29199.079425.11784.11914.25358.11914.40723-.0000025.15234-.043622.2959-.13086.43066-.0871.1348-.2125.2396-.3759.3145s-.3473.1123-.5517.1123c-.2591 0-.4763-.0378-.6514-.1133s-.3125-.1891-.4121-.3408-.152-.3232-.1572-.5147z\"/>\r\n\t\t<path d=\"m7.6637 4.882-1.1094-2.8633h.41016l.74414 2.0801c.059895.16667.11002.32292.15039.46875.044269-.15625.095702-.3125.1543-.46875l.77344-2.0801h.38672l-1.1211 2.8633z\"/>\r\n\t\t<path d=\"m10.857 3.7589v-.33594l1.2129-.00195v1.0625c-.1862.14844-.37826.26009-.57617.33496-.19792.07487-.40104.1123-.60938.1123-.28125 0-.53678-.060221-.7666-.18066-.23-.1204-.4035-.2946-.5207-.5224-.1172-.2279-.1758-.4825-.1758-.7637-3e-7-.27864.058268-.53874.1748-.78027.11654-.24153.28418-.4209.50293-.53809.21875-.11718.4707-.17578.75586-.17578.20703.0000029.3942.033532.56152.10059.16732.06706.2985.16048.39355.28027s.16732.27604.2168.46875l-.3418.09375c-.04297-.14583-.09636-.26041-.16016-.34375-.0638-.083331-.15495-.15006-.27344-.2002-.11849-.050128-.25-.075193-.39453-.075195-.17318.0000026-.32292.02637-.44922.079102-.1263.052737-.22819.12207-.30566.20801-.07748.08594-.1377.18034-.18066.2832-.072917.17709-.10938.36914-.10938.57617-6e-7.25521.043945.46875.13184.64062.087889.17188.21582.29948.38379.38281.16797.083334.34635.125.53516.125.16406 3e-7.32422-.031575.48047-.094727.15625-.063151.27474-.13053.35547-.20215v-.5332z\"/>\r\n\t\t<path d=\"m5.1456 8.9503v-2.0742h.31641v.29492c.1524-.2279.3724-.3418.6602-.3418.125.0000022.23991.022463.34473.067383.10482.044924.18327.10384.23535.17676.052081.072919.08854.15951.10938.25977.013019.065106.019529.17904.019531.3418v1.2754h-.35156v-1.2617c.0001-.1434-.0136-.2505-.0409-.3214-.0273-.071-.0758-.1276-.1455-.17-.0697-.0423-.1514-.0634-.2451-.0634-.1498 0-.279.0475-.3877.1425-.1087.0951-.1631.2754-.1631.5411v1.1328z\"/>\r\n\t\t<path d=\"m7.2413 7.9132c0-.3842.1068-.6687.3204-.8536.1783-.1536.3958-.2304.6523-.2304.28515.0000022.51823.093427.69922.28027.18099.18685.27148.44499.27148.77441-.000002.26693-.040041.47689-.12012.62988-.0801.1529-.1966.2718-.3496.3564s-.32.1269-.501.1269c-.2904 0-.5251-.0931-.7041-.2793-.179-.1861-.2686-.4544-.2686-.8046zm.36133 0c-5e-7.26563.057942.46452.17383.59668.11588.13216.26172.19824.4375.19824.17448 2e-7.31966-.066406.43555-.19922.116-.1328.174-.3353.174-.6075 0-.2565-.0583-.4508-.1748-.583-.1166-.1321-.2614-.1982-.4346-.1982-.17578.0000019-.32162.065757-.4375.19727-.11589.13151-.17383.33008-.17383.5957z\"/>\r\n\t\t<path d=\"m10.366 8.6358.05078.31055c-.09896.020833-.1875.03125-.26562.03125-.1276 0-.22656-.020182-.29688-.060547-.0698-.0404-.1193-.0935-.1479-.1592-.0287-.0658-.043-.2041-.043-.4151v-1.1934h-.25781v-.27344h.25781v-.51367l.34961-.21094v.72461h.35352v.27344h-.35352v1.2129c-.000001.10026.0062.16471.01856.19336.01237.028646.03255.051433.06055.068359.02799.016927.06803.025391.12012.025391.03906 3e-7.09049-.00456.1543-.013672z\"/>\r\n\t\t<path d=\"m3.1955 13.086v-1.8008h-.31055v-.27344h.31055v-.2207c-4e-7-.13932.012369-.24284.037109-.31055.033854-.09114.093424-.16504.17871-.22168s.20475-.08496.3584-.08496c.098957.000003.20833.01172.32812.03516l-.052734.30664c-.072918-.01302-.14193-.01953-.20703-.01953-.10677.000003-.18229.02279-.22656.06836-.044272.04557-.066407.13086-.066406.25586v.19141h.4043v.27344h-.4043v1.8008z\"/>\r\n\t\t<path d=\"m4.09 12.049c-1e-7-.38411.10677-.66862.32031-.85352.17838-.15364.39583-.23047.65234-.23047.28515.000002.51823.09343.69922.28027.18099.18685.27148.44499.27148.77441-.0000021.26693-.040041.47689-.12012.62988-.08008.153-.19662.27181-.34961.35644-.153.08463-.31999.12695-.50098.12695-.29037 0-.52507-.0931-.7041-.2793-.179-.185-.2685-.453-.2685-.804zm.36133 0c-4e-7.26562.057942.46452.17383.59668.11588.13216.26172.19824.4375.19824.17448.000001.31966-.06641.43555-.19922.11588-.13281.17383-.33529.17383-.60742-.0000017-.25651-.05827-.45084-.1748-.58301-.11654-.13216-.26139-.19824-.43457-.19824-.17578.000002-.32162.06576-.4375.19727-.11589.13151-.17383.33008-.17383.5957z\"/>\r\n\t\t<path d=\"m7.8068 13.086v-.30469c-.16146.23438-.38086.35156-.6582.35156-.1224 0-.23665-.02344-.34277-.07031s-.1849-.10579-.23633-.17676c-.051433-.07096-.087565-.15788-.1084-.26074-.014323-.06901-.021485-.17838-.021484-.32812v-1.2852h.35156v1.1504c-6e-7.18359.00716.30729.021484.37109.022135.09245.06901.16504.14062.21777.071614.05274.16016.0791.26562.0791.10547 0 .20443-.02702.29688-.08106.092446-.05404.15788-.1276.19629-.2207s.057616-.22819.057617-.40527v-1.1113h.35156v2.0742z\"/>\r\n\t\t<path d=\"m8.674 13.086v-2.0742h.31641v.29492c.15234-.22786.37239-.3418.66016-.3418.125.000002.23991.02246.34473.06738s.18327.10384.23535.17676.08854.15951.10938.25977c.01302.06511.01953.17904.01953.3418v1.2754h-.35156v-1.2617c-.000002-.14323-.013673-.25032-.041016-.32129-.027345-.07096-.075848-.1276-.14551-.16992-.069663-.04232-.15137-.06347-.24512-.06348-.14974.000002-.27897.04753-.3877.14258-.10872.09505-.16309.27539-.16309.54102v1.1328z\"/>\r\n\t\t<path d=\"m12.246 13.086v-.26172c-.13151.20573-.32487.30859-.58008.30859-.16537 0-.31738-.04557-.45606-.13672-.13867-.09114-.24609-.21842-.32227-.38184-.07617-.16341-.11426-.35124-.11426-.56348 0-.20703.03451-.39486.10352-.56348s.17253-.29785.31055-.3877c.13802-.08984.29232-.13476.46289-.13477.125.000002.23633.02637.33398.0791.09765.05274.17708.12142.23828.20606v-1.0273h.34961v2.8633zm-1.1113-1.0352c-.000001.26563.05599.46419.16797.5957s.24414.19727.39648.19726c.15364.000001.28418-.06283.3916-.18848s.16113-.31738.16113-.5752c-.000001-.28385-.05469-.49219-.16406-.625-.10938-.13281-.24414-.19922-.4043-.19922-.15625.000002-.28678.0638-.3916.19141s-.15723.32878-.15723.60352z\"/>\r\n\t</g>\r\n</svg>\r\n";

		/// <summary>
		/// When true, SetImageDrawable reports that a new layout pass is needed if the new
		/// drawable's intrinsic size differs from the old one. When false, only a redraw is
		/// requested.
		/// </summary>
		[Browsable(true)]
		public bool AdjustViewBounds { get; set; } = true;

		/// <summary>
		/// Used only when fillMode is not fill, to place the scaled drawable inside the padded
		/// area. ConfigureBounds turns it into an absolute gravity with the current layout
		/// direction.
		/// </summary>
		[Browsable(true)]
		public GravityFlags Gravity { get; set; } = GravityFlags.Center;

		/// <summary>
		/// Shared counter that gives each instance its own number.
		/// </summary>
		private static int lastSvgId = 1;

		/// <summary>
		/// Taken from the counter when the instance is created. It prefixes trace and error
		/// messages so that views can be told apart, and it is drawn over the image when tracing is
		/// on.
		/// </summary>
		private readonly int svgId = lastSvgId++;
		private ILogger logger = XamSvg.Shared.Config.NativeLogger;

		private SvgFillMode fillMode;
		private Drawable imageDrawable;
		private ISite site;
		private bool traceEnabled;
		private string colorMapping;
		private string colorMappingSelected;
		private string colorMappingDisabled;
		/// <summary>
		/// Zero means no resource. At load time a non-blank svg string takes precedence over this
		/// id. The Svg setter resets it to 0, and SetSvg clears svg, so each of them switches the
		/// source.
		/// </summary>
		private int svgRawResourceId;
		private IMatrix viewportTransform;
		private string svg;
		private bool autoMirrored;
		/// <summary>
		/// Written by OnDraw. The Pressed and Selected setters compare against it so that a change
		/// which leaves the drawn state the same causes no redraw.
		/// </summary>
		private ImageState currentSvgState;

		/// <summary>
		/// Used when the runtime wraps an existing Java object. It skips PreInit and Init, so no
		/// attributes are read and nothing is loaded.
		/// </summary>
		protected SvgImageView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer): base(javaReference, transfer)
		{

		}


		/// <summary>
		/// Replacing the logger affects only later trace calls. traceEnabled was copied from the
		/// original logger in PreInit.
		/// </summary>
		[Browsable(false)]
		public ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		/// <summary>
		/// Read by FinishInit. Views created in code start with false and load on the calling
		/// thread. Views inflated from XML default to true unless the loadAsync attribute says
		/// otherwise.
		/// </summary>
		[Browsable(true)]
		public bool IsLoadAsync { get; set; }

		/// <summary>
		/// Intrinsic width of the main drawable, set by UpdateDrawable. It is -1 after the drawable
		/// is cleared, and OnMeasure and OnDraw both treat a non-positive value as nothing to show.
		/// </summary>
		[Browsable(true)]
		public int DrawableWidth { get; private set; }

		[Browsable(true)]
		public int DrawableHeight { get; private set; }

		/// <summary>
		/// When false, pressing the view never switches to the selected drawable. ComputeState
		/// still honours Selected.
		/// </summary>
		[Browsable(true)]
		public bool IsHighlightOnPressedEnabled { get; set; }

		[Browsable(true)]
		public bool IsSelectionEnabled { get; set; }

		/// <summary>
		/// Pushes the flag to every drawable that exists now. FinishInitInternal applies the stored
		/// value to drawables built later.
		/// </summary>
		[Browsable(true)]
		public bool AutoMirrored
		{
			get
			{
				return autoMirrored;
			}
			set
			{
				autoMirrored = value;
				if (imageDrawable != null)
				{
					imageDrawable.AutoMirrored = value;
				}

				if (ImageSelectedDrawable != null)
				{
					ImageSelectedDrawable.AutoMirrored = value;
				}

				if (ImageDisabledDrawable != null)
				{
					ImageDisabledDrawable.AutoMirrored = value;
				}

				PostInvalidate();
			}
		}


		/// <summary>
		/// Setting the direction forwards it to the drawables at once, through
		/// UpdateLayoutDirection, and schedules a redraw.
		/// </summary>
		public override LayoutDirection LayoutDirection
		{
			get
			{
				return base.LayoutDirection;
			}
			set
			{
				base.LayoutDirection = value;
				UpdateLayoutDirection();
				PostInvalidate();
			}
		}

		/// <summary>
		/// On KitKat and later this returns early while the direction is still inherited and
		/// unresolved. For that reason it is also called from OnMeasure, OnAttachedToWindow and the
		/// install step, so it runs again once the direction is known.
		/// </summary>
		private void UpdateLayoutDirection()
		{
			if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat &&
				!IsLayoutDirectionResolved)
			{
				// Wait until the layout direction is resolved if it inherits
				// the direction from its parents.
				return;
			}

			// An SvgPictureDrawable takes the direction through its own property, on any API
			// level. Any other drawable gets SetLayoutDirection, which is only called from API 23
			// (M) onward.
			if (imageDrawable is SvgPictureDrawable svgDrawable)
			{
				svgDrawable.MyLayoutDirection = this.LayoutDirection;
			}
			else if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
			{
				imageDrawable?.SetLayoutDirection(this.LayoutDirection);
			}

			// The selected and disabled slots are filled from the SvgPictureDrawable items of the
			// load result, which is why they are cast directly here.
			if (ImageSelectedDrawable != null)
			{
				SvgPictureDrawable selectedDrawable = (SvgPictureDrawable)ImageSelectedDrawable;
				selectedDrawable.MyLayoutDirection = this.LayoutDirection;
			}

			if (ImageDisabledDrawable != null)
			{
				SvgPictureDrawable disabledDrawable = (SvgPictureDrawable)ImageDisabledDrawable;
				disabledDrawable.MyLayoutDirection = this.LayoutDirection;
			}
		}

		/// <summary>
		/// The component site. Its DesignMode flag makes FinishInit load synchronously and lets
		/// FinishInitInternal use the designer fallback renderer.
		/// </summary>
		public ISite Site
		{
			get
			{
				return site;
			}
			set
			{
				site = value;
				var d = value?.DesignMode;
				logger.Trace(() => $"ISite set. DesignMode:{value?.DesignMode}", true);
			}
		}

		/// <summary>
		/// Raised from Dispose only when managed disposal is requested.
		/// </summary>
		public event EventHandler Disposed;

		/// <summary>
		/// Also gates the trace calls that pass traceEnabled and the id overlay in OnDraw. Only
		/// drawables that are SvgPictureDrawable receive the flag.
		/// </summary>
		[Browsable(true)]
		public bool TraceEnabled
		{
			get { return traceEnabled; }
			set
			{
				traceEnabled = value;
				if (imageDrawable != null && imageDrawable is SvgPictureDrawable svgPictureDrawable)
				{
					svgPictureDrawable.TraceEnabled = value;
				}
				if (ImageSelectedDrawable != null && ImageSelectedDrawable is SvgPictureDrawable svgPictureDrawableSelected)
				{
					svgPictureDrawableSelected.TraceEnabled = value;
				}
				if (ImageDisabledDrawable != null && ImageDisabledDrawable is SvgPictureDrawable svgPictureDrawableDisabled)
				{
					svgPictureDrawableDisabled.TraceEnabled = value;
				}
			}
		}

		/// <summary>
		/// Updates the existing drawables and redraws without reloading. It does not recompute
		/// bounds, so ConfigureBounds uses the new mode on the next size change or drawable
		/// install. OnMeasure reads it on the next measure pass.
		/// </summary>
		[Browsable(true)]
		public SvgFillMode FillMode
		{
			get
			{
				return fillMode;
			}
			set
			{
				fillMode = value;
				if (imageDrawable != null && imageDrawable is SvgPictureDrawable svgPictureDrawable)
				{
					svgPictureDrawable.FillMode = value;
				}
				if (ImageSelectedDrawable != null && ImageSelectedDrawable is SvgPictureDrawable svgPictureDrawableSelected)
				{
					svgPictureDrawableSelected.FillMode = value;
				}
				if (ImageDisabledDrawable != null && ImageDisabledDrawable is SvgPictureDrawable svgPictureDrawableDisabled)
				{
					svgPictureDrawableDisabled.FillMode = value;
				}
				PostInvalidate();
			}
		}

		/// <summary>
		/// Every mapping setter starts a full reload. Setting all three mappings in a row therefore
		/// starts three loads, and each new load cancels the one before it. The text is parsed in
		/// FinishInitInternal as old=new AARRGGBB pairs separated by ';'.
		/// </summary>
		[Browsable(true)]
		public string ColorMapping
		{
			get
			{
				return colorMapping;
			}
			set
			{
				colorMapping = value;
				FinishInit(Context);
			}
		}

		/// <summary>
		/// When this is null or fails to parse, no selected drawable is built and pressing or
		/// selecting the view leaves the normal image shown.
		/// </summary>
		[Browsable(true)]
		public string ColorMappingSelected
		{
			get
			{
				return colorMappingSelected;
			}
			set
			{
				colorMappingSelected = value;
				FinishInit(Context);
			}
		}

		/// <summary>
		/// When this is null or fails to parse, no disabled drawable is built and a disabled view
		/// keeps showing the normal image.
		/// </summary>
		[Browsable(true)]
		public string ColorMappingDisabled
		{
			get
			{
				return colorMappingDisabled;
			}
			set
			{
				colorMappingDisabled = value;
				FinishInit(Context);
			}
		}

		/// <summary>
		/// Passed to every SvgFactory call, including the error fallback. Changing it reloads all
		/// drawables.
		/// </summary>
		[Browsable(false)]
		public IMatrix ViewportTransform
		{
			get { return viewportTransform; }
			set {
				viewportTransform = value;
				FinishInit(Context);
			}
		}

		/// <summary>
		/// Clears the resource id, so the string becomes the source. A null or blank string with no
		/// resource empties the view.
		/// </summary>
		[Browsable(true)]
		public string Svg
		{
			get { return svg; }
			set
			{
				svg = value;
				svgRawResourceId = 0;
				FinishInit(Context);
			}
		}

		/// <summary>
		/// Read-only from outside. It changes only through SetImageDrawable, which keeps the
		/// callback, intrinsic size and bounds in step.
		/// </summary>
		public Drawable ImageDrawable
		{
			get
			{
				return imageDrawable;
			}
		}

		/// <returns>
		/// null if image was not changed,
		/// false if new image is null,
		/// true if new image is not null.
		/// </returns> 
		private bool? SetImageDrawable(Drawable value)
		{
			// Reference comparison: setting the same instance again does nothing and returns null.
			// Example: replacing a 24x24 drawable with a 48x48 one while AdjustViewBounds is true
			// returns true. Replacing it with another 24x24 drawable returns false, which means
			// only a redraw is needed.
			if (imageDrawable != value)
			{
				// The old sizes are captured before UpdateDrawable overwrites them, because the
				// comparison below needs both.
				var previousWidth = DrawableWidth;
				var previousHeight = DrawableHeight;
				UpdateDrawable(value);
				return AdjustViewBounds && value != null && (previousWidth != DrawableWidth || previousHeight != DrawableHeight);
			}
			return null;
		}

		/// <summary>
		/// A null argument means the drawable did not change, so nothing is done. True posts
		/// RequestLayout and Invalidate to the UI queue, and the token is checked again when the
		/// post runs so that a load superseded in the meantime does nothing. False only posts a
		/// redraw.
		/// </summary>
		private void InvalidateIfNeeded(bool? shouldRequestLayout, CancellationToken cancel)
		{
			logger.Trace(() => $"ImageDrawable should update. shouldRequestLayout:{shouldRequestLayout} cancelled:{cancel.IsCancellationRequested}", true);
			if (shouldRequestLayout != null && !cancel.IsCancellationRequested)
			{
				logger.Trace(() => $"ImageDrawable updated. shouldRequestLayout:{shouldRequestLayout} cancelled:{cancel.IsCancellationRequested}", true);
				if (!cancel.IsCancellationRequested)
				{
					if (shouldRequestLayout.Value)
					{
						Post(() =>
						{
							if (!cancel.IsCancellationRequested)
							{
								this.RequestLayout();
								this.Invalidate();
							}
						});
					}
					else
					{
						this.PostInvalidate();
					}
				}
			}
		}

		/// <summary>
		/// Drawn instead of the main drawable when ComputeState returns Selected. ConfigureBounds
		/// gives it the same bounds as the main drawable. FinishInit disposes and clears it before
		/// every reload.
		/// </summary>
		public Drawable ImageSelectedDrawable
		{
			get;
			set;
		}
		public Drawable ImageDisabledDrawable
		{
			get;
			set;
		}

		/// <summary>
		/// Replaced on each FinishInit, which first cancels the old one so that any load still
		/// running discards its result. Dispose cancels it as well.
		/// </summary>
		private CancellationTokenSource cancelSource = new CancellationTokenSource();

		/// <summary>
		/// Runs once, before the first instance is created or any static member is used, so the SVG
		/// library is set up before any load.
		/// </summary>
		static SvgImageView()
		{
			Setup.InitSvgLib();
		}
		#region Constructors

		/// <summary>
		/// Creates the view from code. Nothing is loaded until Svg or SetSvg is called.
		/// </summary>
		public SvgImageView(Context context) : base(context)
		{
			PreInit();
		}

		/// <summary>
		/// Inflation constructor: the XML attributes are read in Init, which then starts the first
		/// load.
		/// </summary>
		public SvgImageView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			PreInit();
			Init(context, attrs);
		}

		public SvgImageView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			PreInit();
			Init(context, attrs, defStyle);
		}
		public SvgImageView(Context context, IAttributeSet attrs, int defStyle, int defStyleRes)
			: base(context, attrs, defStyle, defStyleRes)
		{

			PreInit();
			Init(context, attrs, defStyle, defStyleRes);
		}

		/// <summary>
		/// The mapping fields are assigned directly, without their reloading setters, so only the
		/// final Svg assignment starts a load.
		/// </summary>
		public SvgImageView(Context context, string svgString, string colorMappingString = null, string colorMappingSelectedString = null, string colorMappingDisabledString = null) : base(context)
		{
			PreInit();
			colorMapping = colorMappingString;
			colorMappingSelected = colorMappingSelectedString;
			colorMappingDisabled = colorMappingDisabledString;
			this.Svg = svgString;
		}

		/// <summary>
		/// Assigns the fields directly so that exactly one load runs, and clears svg so that the
		/// resource id is used. The given context is the one used for loading. It returns true in
		/// every case, whatever the load's outcome.
		/// </summary>
		public bool SetSvg(Context context, int svgRawResourceId, string colorMappingString = null, string colorMappingSelectedString = null, string colorMappingDisabledString = null)
		{
			colorMapping = colorMappingString;
			colorMappingSelected = colorMappingSelectedString;
			colorMappingDisabled = colorMappingDisabledString;
			svg = null;
			this.svgRawResourceId = svgRawResourceId;
			FinishInit(context);
			return true;
		}
		#endregion

		#region Init

		/// <summary>
		/// Must run before Init, because Init's property setters rely on the trace flag being set.
		/// The view layer is forced to software rendering.
		/// </summary>
		private void PreInit()
		{
			this.IsHighlightOnPressedEnabled = true;
			this.IsSelectionEnabled = true;
			this.traceEnabled = logger.TraceEnabled;
			SetLayerType(LayerType.Software, null);
		}

		/// <summary>
		/// With no attribute set, values come only from the style resource defStyleRes. Otherwise
		/// they come from the XML attributes, resolved against the default style. Both the id and
		/// the string are read from the same svg attribute, and a non-blank string wins at load
		/// time. Setters such as FillMode and AutoMirrored run here but find no drawables yet, and
		/// the fields are only applied by the FinishInit call at the end.
		/// </summary>
		private void Init(Context context, IAttributeSet attrs, int defStyleAttr = 0, int defStyleRes = 0)
		{
			if (attrs == null)
				using (var a = context.ObtainStyledAttributes(defStyleRes, Resource.Styleable.SvgImageView))
				{
					svgRawResourceId = a.GetResourceId(Resource.Styleable.SvgImageView_svg, 0);
					svg = a.GetString(Resource.Styleable.SvgImageView_svg);
					colorMapping = a.GetString(Resource.Styleable.SvgImageView_colorMapping);
					colorMappingSelected = a.GetString(Resource.Styleable.SvgImageView_colorMappingSelected);
					colorMappingDisabled = a.GetString(Resource.Styleable.SvgImageView_colorMappingDisabled);
					TraceEnabled = a.GetBoolean(Resource.Styleable.SvgImageView_traceEnabled, false);
					IsLoadAsync = a.GetBoolean(Resource.Styleable.SvgImageView_loadAsync, true);
					FillMode = (SvgFillMode)a.GetInteger(Resource.Styleable.SvgImageView_fillMode, 0);
					AdjustViewBounds = a.GetBoolean(Resource.Styleable.SvgImageView_android_adjustViewBounds, true);
					Gravity = (GravityFlags)a.GetInt(Resource.Styleable.SvgImageView_android_gravity, (int)GravityFlags.Center);
					AutoMirrored = a.GetBoolean(Resource.Styleable.SvgImageView_android_autoMirrored, false);
					a.Recycle();
				}
			else
				using (var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.SvgImageView, defStyleAttr, defStyleRes))
				{
					svgRawResourceId = a.GetResourceId(Resource.Styleable.SvgImageView_svg, 0);
					svg = a.GetString(Resource.Styleable.SvgImageView_svg);
					colorMapping = a.GetString(Resource.Styleable.SvgImageView_colorMapping);
					colorMappingSelected = a.GetString(Resource.Styleable.SvgImageView_colorMappingSelected);
					colorMappingDisabled = a.GetString(Resource.Styleable.SvgImageView_colorMappingDisabled);
					TraceEnabled = a.GetBoolean(Resource.Styleable.SvgImageView_traceEnabled, false);
					IsLoadAsync = a.GetBoolean(Resource.Styleable.SvgImageView_loadAsync, true);
					FillMode = (SvgFillMode)a.GetInteger(Resource.Styleable.SvgImageView_fillMode, 0);
					AdjustViewBounds = a.GetBoolean(Resource.Styleable.SvgImageView_android_adjustViewBounds, true);
					Gravity = (GravityFlags)a.GetInt(Resource.Styleable.SvgImageView_android_gravity, (int)GravityFlags.Center);
					AutoMirrored = a.GetBoolean(Resource.Styleable.SvgImageView_android_autoMirrored, false);
					a.Recycle();
				}
			// Loads once, after every attribute has been read, rather than once per setter.
			this.FinishInit(context);
		}

		/// <summary>
		/// Order matters: cancel the previous load, create the token for this one, dispose the
		/// state drawables, clear the main drawable, and only then start loading. Any load still
		/// running checks its own cancelled token and leaves the newly installed drawables alone.
		/// </summary>
		private void FinishInit(Context context)
		{
			logger.Trace(() => $"svg{this.svgId} FinishInit load from {(!string.IsNullOrWhiteSpace(svg) ? "string '" + this.svg + "'" : $"resource {this.svgRawResourceId}")}.", traceEnabled);
			cancelSource.Cancel();
			// The token is captured here, and every later check in this load, including the posted
			// install, uses this token rather than the field.
			var cancel = (cancelSource = new CancellationTokenSource()).Token;
			var oldImageSelected = ImageSelectedDrawable;
			if (oldImageSelected != null)
			{
				ImageSelectedDrawable = null;
				oldImageSelected.Dispose();
			}
			var oldImageDisabled = ImageDisabledDrawable;
			if (oldImageDisabled != null)
			{
				ImageDisabledDrawable = null;
				oldImageDisabled.Dispose();
			}
			var oldImageDrawable = imageDrawable;
			var shouldRequest = (bool?)null;
			if (oldImageDrawable != null)
			{
				// The main drawable is detached through SetImageDrawable, which drops its callback
				// and resets the sizes, before it is disposed. For a non-null old drawable this
				// returns false, not null, so the empty-source branch below knows a redraw is
				// needed.
				shouldRequest = SetImageDrawable(null);
				oldImageDrawable.Dispose();
			}

			// No source at all: the view stays empty and is redrawn only if something was removed.
			// When a load does follow, the view is not redrawn until the new drawable is
			// installed.
			if (string.IsNullOrWhiteSpace(svg) && svgRawResourceId == 0)
			{
				if (shouldRequest != null)
				{
					Invalidate();
				}
				return;
			}

			if (IsLoadAsync)
			{
				// In design mode the load runs synchronously even when async loading is requested.
				if (Site?.DesignMode == true)
				{
					LoadDrawables(context, cancel);
				}
				else
				{
					Task.Run(() =>
					{
						LoadDrawables(context, cancel);
					});
				}
			}
			else
			{
				LoadDrawables(context, cancel);
			}
		}

		/// <summary>
		/// May run on a pool thread. It builds the drawables and, on failure, the error image. It
		/// then installs the result on the main looper, either directly when already there or
		/// through Post.
		/// </summary>
		private void LoadDrawables(Context context, CancellationToken cancel)
		{
			var result = FinishInitInternal(context, cancel);
			// A null result caused by cancellation does not show the error image. Only a real
			// failure does.
			if (result == null && !cancel.IsCancellationRequested)
			{
				Drawable errorDrawable = SvgFactory.GetDrawable(null, ErrorSvg, cancel, (ISvgColorMapper)null, fillMode, viewportTransform);
				if (errorDrawable == null)
				{
					// When the regular factory gives nothing, the designer renderer is tried,
					// sized to the view's current Width and Height.
					errorDrawable = SvgFactory.GetDrawableForDesigner(null, ErrorSvg, Width, Height, cancel, null, fillMode, viewportTransform);
				}
				if (errorDrawable != null)
				{
					// The error image has no selected or disabled variants, so ComputeState
					// reports Normal in every state and this image is always the one drawn.
					result = Tuple.Create<Drawable, SvgPictureDrawable, SvgPictureDrawable>(errorDrawable, null, null);
				}
			}

			if (!cancel.IsCancellationRequested && result != null)
			{
				Action install = () =>
				{
					if (cancel.IsCancellationRequested)
						return;
					// The state drawables are stored before SetImageDrawable, so that the
					// ConfigureBounds call inside UpdateDrawable also sets their bounds.
					ImageDisabledDrawable = result.Item3;
					ImageSelectedDrawable = result.Item2;
					var shouldRequestLayout = SetImageDrawable(result.Item1);
					UpdateLayoutDirection();
					InvalidateIfNeeded(shouldRequestLayout, cancel);
				};
				if (Looper.MyLooper() == Looper.MainLooper)
					install();
				else
					Post(install);
			}
		}

		/// <summary>
		/// Parses the three color mappings, then builds the main drawable and, for each mapping
		/// that parsed, a variant drawable. It returns null when the main drawable is missing, when
		/// the load is cancelled, or when any exception is thrown. A main mapping that fails to
		/// parse is logged and the image is built unmapped.
		/// </summary>
		private Tuple<Drawable, SvgPictureDrawable, SvgPictureDrawable> FinishInitInternal(Context context, CancellationToken cancel)
		{
			logger.Trace(() => $"svg{this.svgId} FinishInitInternal {this.svg} {this.svgRawResourceId}", traceEnabled);
			Drawable image;
			SvgPictureDrawable selected = null;
			SvgPictureDrawable disabled = null;

			ISvgColorMapper colorMapping = null;

			if (this.colorMapping != null)
			{
				try
				{
					colorMapping = SvgColorMapperFactory.FromString(this.colorMapping);
				}
				catch
				{
					Android.Util.Log.Error("svg", $"svg{svgId} Invalid colorMapper. Should be [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*. Is {this.colorMapping}");
				}
			}

			ISvgColorMapper colorMappingSelected = null;

			if (this.colorMappingSelected != null)
			{
				try
				{
					colorMappingSelected = SvgColorMapperFactory.FromString(this.colorMappingSelected);
				}
				catch
				{
					Android.Util.Log.Error("svg", $"svg{svgId} Invalid colorMapperSelected. Should be [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*. Is {this.colorMappingSelected}");
				}
			}

			ISvgColorMapper colorMappingDisabled = null;

			if (this.colorMappingDisabled != null)
			{
				try
				{
					colorMappingDisabled = SvgColorMapperFactory.FromString(this.colorMappingDisabled);
				}
				catch
				{
					Android.Util.Log.Error("svg", $"svg{svgId} Invalid colorMappingDisabled. Should be [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*. Is {this.colorMappingDisabled}");
				}
			}
			// Everything built below reads svg, svgRawResourceId and the other fields at this
			// moment. A later change to them is picked up by the reload that change itself starts.
			try
			{
				// Same source rule as everywhere else: a non-blank string is used, otherwise the
				// resource id.
				image =
					!string.IsNullOrWhiteSpace(svg)
						? SvgFactory.GetDrawable(context, svg, cancel, colorMapping, fillMode, viewportTransform)
						: SvgFactory.GetDrawable(context, svgRawResourceId, cancel, colorMapping, fillMode, viewportTransform);

				// The designer fallback applies only to a string source, and only in design mode.
				if (image == null && Site?.DesignMode == true && !string.IsNullOrWhiteSpace(svg) && !cancel.IsCancellationRequested)
				{
					image = SvgFactory.GetDrawableForDesigner(context, svg, Width, Height, cancel, colorMapping, fillMode, viewportTransform);
				}
				if (image == null || cancel.IsCancellationRequested)
					return null;

				// Tags the drawable with this view's id and trace flag so that its own trace
				// output can be matched to the view.
				if (image is SvgPictureDrawable svgPictureDrawable)
				{
					svgPictureDrawable.TraceEnabled = this.TraceEnabled;
					svgPictureDrawable.SvgId = this.svgId;
				}

				// A variant is built only when its mapper parsed. The factory may still return
				// null, and that leaves the slot empty.
				if (colorMappingSelected != null)
				{
					selected =
						!string.IsNullOrWhiteSpace(svg)
							? SvgFactory.GetDrawable(context, svg, cancel, colorMappingSelected, fillMode, viewportTransform)
							: SvgFactory.GetDrawable(context, svgRawResourceId, cancel, colorMappingSelected, fillMode, viewportTransform);

					if (cancel.IsCancellationRequested)
						return null;

					if (selected is SvgPictureDrawable selectedPictureDrawable)
					{
						selectedPictureDrawable.TraceEnabled = this.TraceEnabled;
						selectedPictureDrawable.SvgId = this.svgId;
					}
				}

				if (colorMappingDisabled != null)
				{
					disabled =
						(!string.IsNullOrWhiteSpace(svg))
							? SvgFactory.GetDrawable(context, svg, cancel, colorMappingDisabled, fillMode, viewportTransform)
							: SvgFactory.GetDrawable(context, svgRawResourceId, cancel, colorMappingDisabled, fillMode, viewportTransform);

					if (cancel.IsCancellationRequested)
						return null;

					if (disabled is SvgPictureDrawable disabledPictureDrawable)
					{
						disabledPictureDrawable.TraceEnabled = this.TraceEnabled;
						disabledPictureDrawable.SvgId = this.svgId;
					}
				}
			}
			catch (Exception ex)
			{
				// Any parse or factory exception is logged with the source, and the null return
				// makes LoadDrawables try the error image.
				Android.Util.Log.Error(
					"svg",
					$"svg{svgId} Exception parsing content of id={svgRawResourceId}, svg={svg}: {ex.Message}: {ex.StackTrace}");
				return null;
			}
			// Applied after the try block, because image is known to be non-null here. The
			// variants are checked for null separately.
			image.AutoMirrored = AutoMirrored;
			if (selected != null)
			{
				selected.AutoMirrored = AutoMirrored;
			}
			if (disabled != null)
			{
				disabled.AutoMirrored = AutoMirrored;
			}
			return Tuple.Create(image, selected, disabled);
		}
		#endregion

		/// <summary>
		/// Accepts all three slots, so that each drawable can schedule and invalidate itself
		/// through this view.
		/// </summary>
		protected override bool VerifyDrawable(Drawable who)
		{
			return base.VerifyDrawable(who) || imageDrawable == who || ImageSelectedDrawable == who || ImageDisabledDrawable == who;
		}

		/// <summary>
		/// PostInvalidate is used for the view's own drawables, so a drawable may request a redraw
		/// from any thread.
		/// </summary>
		public override void InvalidateDrawable(Drawable drawable)
		{
			if (imageDrawable == drawable || ImageSelectedDrawable == drawable || ImageDisabledDrawable == drawable)
			{
				PostInvalidate();
			}
			else
			{
				base.InvalidateDrawable(drawable);
			}
		}

		/// <summary>
		/// The old drawable loses its callback and its scheduled work first, so it can no longer
		/// invalidate this view. The new one gets the view's current drawable state, records its
		/// intrinsic size, and has its bounds computed for the current size. That computation is
		/// skipped while the view has zero width or height.
		/// </summary>
		void UpdateDrawable(Drawable d)
		{
			if (imageDrawable != null)
			{
				imageDrawable.SetCallback(null);
				UnscheduleDrawable(imageDrawable);
			}

			if (d != null)
			{
				d.SetCallback(this);
				if (d.IsStateful)
					d.SetState(GetDrawableState());
				DrawableWidth = d.IntrinsicWidth;
				DrawableHeight = d.IntrinsicHeight;
				imageDrawable = d;
				ConfigureBounds(Width, Height);
			}
			else
			{
				imageDrawable = null;
				// -1 marks that there is no image. OnDraw and OnMeasure both require positive
				// sizes.
				DrawableWidth = DrawableHeight = -1;
			}
		}

		/// <summary>
		/// Produces 0x0 when there is no drawable, when its intrinsic size is not positive, or when
		/// a bounded spec has zero size. Otherwise it picks a size from the spec modes, the padding
		/// and the intrinsic aspect ratio, according to fillMode.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var widthSpecMode = MeasureSpec.GetMode(widthMeasureSpec);
			var widthSpecSize = MeasureSpec.GetSize(widthMeasureSpec);
			var heightSpecMode = MeasureSpec.GetMode(heightMeasureSpec);
			var heightSpecSize = MeasureSpec.GetSize(heightMeasureSpec);
			logger.Trace(() => $"svg{this.svgId} widthSpecMode:{widthSpecMode} widthSpecSize:{widthSpecSize} heightSpecMode:{heightSpecMode} heightSpecSize:{heightSpecSize} fillMode:{fillMode} DrawableWidth:{DrawableWidth} DrawableHeight:{DrawableHeight}", traceEnabled);
			var finalSize = new Size(0, 0);
			if (imageDrawable != null && DrawableWidth > float.Epsilon && DrawableHeight > float.Epsilon
				&& (widthSpecSize > 0 || widthSpecMode == MeasureSpecMode.Unspecified)
				&& (heightSpecSize > 0 || heightSpecMode == MeasureSpecMode.Unspecified))
			{
				if (widthSpecMode == MeasureSpecMode.Exactly && heightSpecMode == MeasureSpecMode.Exactly)
				{
					finalSize.Width = widthSpecSize;
					finalSize.Height = heightSpecSize;
				}
				else
				{
					var paddingWidth = PaddingStart + PaddingEnd;
					var paddingHeight = PaddingTop + PaddingBottom;
					// Intrinsic width divided by height. For example, a 200x100 drawable gives 2.
					var factor = (float)this.DrawableWidth / this.DrawableHeight;

					// Neither dimension is constrained, so the intrinsic size plus padding is
					// used. Unless the mode is fill, the height is then recomputed from the width.
					// Example: a 200x100 drawable with no padding and zero specs gives 200 wide
					// and ceil(200 / 2) = 100 high.
					if (widthSpecMode == MeasureSpecMode.Unspecified && heightSpecMode == MeasureSpecMode.Unspecified)
					{
						var desired = new Size(Math.Max(widthSpecSize, this.DrawableWidth), Math.Max(heightSpecSize, this.DrawableHeight));

						finalSize.Width = Math.Max(widthSpecSize, this.DrawableWidth + paddingWidth);
						finalSize.Height = Math.Max(heightSpecSize, this.DrawableHeight + paddingHeight);

						// Keep the aspect ratio when the fillMode is not fill
						if (fillMode != SvgFillMode.fill)
						{
							if (finalSize.Width == 0)
							{
								finalSize.Width = (int)Math.Ceiling(desired.Height * factor) + paddingWidth;
							}
							else
							{
								finalSize.Height = (int)Math.Ceiling(desired.Width / factor) + paddingHeight;
							}
						}
					}
					else if (heightSpecMode == MeasureSpecMode.Unspecified)
					{
						if (fillMode == SvgFillMode.meet)
						{
							finalSize.Width = widthSpecSize;
							finalSize.Height = (int)Math.Ceiling(Math.Max(0, widthSpecSize - paddingWidth) / factor) + paddingHeight;
						}
						else
						{
							finalSize.Width = widthSpecSize;
							finalSize.Height = Math.Max(heightSpecSize, this.DrawableHeight + paddingHeight);
						}
					}
					else if (widthSpecMode == MeasureSpecMode.Unspecified)
					{
						if (fillMode == SvgFillMode.meet)
						{
							finalSize.Width = (int)Math.Ceiling(Math.Max(0, heightSpecSize - paddingHeight) * factor) + paddingWidth;
							finalSize.Height = heightSpecSize;
						}
						else
						{
							finalSize.Width = Math.Max(widthSpecSize, this.DrawableWidth + paddingWidth);
							finalSize.Height = heightSpecSize;
						}
					}
					else if (fillMode == SvgFillMode.fill)
					{
						finalSize.Width = widthSpecSize;
						finalSize.Height = heightSpecSize;
					}
					else
					{
						// Exact width: the height that keeps the ratio is capped by the height
						// limit. Example: width exactly 300, height at most 100, factor 2: the
						// required height of 150 is capped to 100.
						if (widthSpecMode == MeasureSpecMode.Exactly)
						{
							var requiredHeight = (int)Math.Ceiling(Math.Max(0, widthSpecSize - paddingWidth) / factor) + paddingHeight;
							finalSize.Width = widthSpecSize;
							finalSize.Height = Math.Min(requiredHeight, heightSpecSize);
						}
						else if (heightSpecMode == MeasureSpecMode.Exactly)
						{
							var requiredWidth = (int)Math.Ceiling(Math.Max(0, heightSpecSize - paddingHeight) * factor) + paddingWidth;
							finalSize.Width = Math.Min(requiredWidth, widthSpecSize);
							finalSize.Height = heightSpecSize;
						}
						else
						{
							var width = (double)this.DrawableWidth;
							var height = (double)this.DrawableHeight;

							var maxWidth = Math.Max(0, widthSpecSize - paddingWidth);
							var maxHeight = Math.Max(0, heightSpecSize - paddingHeight);
							XamSvg.Shared.Utils.DimensionExtensions.Scale(ref width, ref height, maxWidth, maxHeight, fillMode);
							
							if (fillMode == SvgFillMode.slice)
							{
								if (width > maxWidth) width = maxWidth;
								if (height > maxHeight) height = maxHeight;
							}

							finalSize.Width = Math.Min(widthSpecSize, paddingWidth + (int)Math.Ceiling(width));
							finalSize.Height = Math.Min(heightSpecSize, paddingHeight + (int)Math.Ceiling(height));
						}
					}
				}
			}
			logger.Trace(() => $"svg{this.svgId} MeasuredDimension : w={finalSize.Width}, h={finalSize.Height}", traceEnabled);
			SetMeasuredDimension(finalSize.Width, finalSize.Height);
			// Retried here because UpdateLayoutDirection returns early until the direction has
			// been resolved.
			UpdateLayoutDirection();
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			logger.Trace(() => $"svg{this.svgId} SvgImageView OnSizeChanged {w} x {h}", traceEnabled);
			ConfigureBounds(w, h);
		}
		/// <summary>
		/// Sets the same rectangle on all three drawables. It returns early without a drawable or
		/// with a zero size. In fill mode the rectangle is the whole padded area. Otherwise the
		/// scaled drawable is aligned by Gravity: only centre and right or bottom shift it, and any
		/// other horizontal or vertical gravity leaves it at the start edge.
		/// </summary>
		void ConfigureBounds(int w, int h)
		{
			if (imageDrawable == null || w == 0 || h == 0)
				return;
			int vwidth = w - PaddingStart - PaddingEnd;
			int vheight = h - PaddingTop - PaddingBottom;
			// The left offset is the start padding in LTR and the end padding otherwise, because
			// in RTL the end side is on the left.
			var padding = LayoutDirection == LayoutDirection.Ltr ? PaddingStart : PaddingEnd;

			int l, t, r, b;
			if (fillMode != SvgFillMode.fill)
			{
				var width = (double)this.DrawableWidth;
				var height = (double)this.DrawableHeight;

				DimensionExtensions.Scale(ref width, ref height, vwidth, vheight, fillMode);
				if (fillMode == SvgFillMode.slice)
				{
					if (width > vwidth) width = vwidth;
					if (height > vheight) height = vheight;
				}
				var dx = 0;
				var dy = 0;
				var gravity = Android.Views.Gravity.GetAbsoluteGravity(this.Gravity, this.LayoutDirection);
				switch (gravity & GravityFlags.HorizontalGravityMask)
				{
					case GravityFlags.CenterHorizontal:
						// Example: a scaled 200x100 image in a 300x100 padded area with centre
						// gravity and no padding gives dx = round(100 / 2) = 50, dy = 0, and
						// bounds (50, 0, 250, 100).
						dx = (int)Math.Round((vwidth - width) / 2);
						break;
					case GravityFlags.Right:
						dx = (int)Math.Round(vwidth - width);
						break;
				}

				switch (gravity & GravityFlags.VerticalGravityMask)
				{
					case GravityFlags.CenterVertical:
						dy = (int)Math.Round((vheight - height) / 2);
						break;
					case GravityFlags.Bottom:
						dy = (int)Math.Round(vheight - height);
						break;
				}
				l = padding + dx;
				t = PaddingTop + dy;
				r = (int)Math.Round(padding + dx + width);
				b = (int)Math.Round(PaddingTop + dy + height);
			}
			else
			{
				l = padding;
				t = PaddingTop;
				r = padding + vwidth;
				b = PaddingTop + vheight;
			}
			imageDrawable.SetBounds(l, t, r, b);
			if (ImageSelectedDrawable != null)
			{
				ImageSelectedDrawable.SetBounds(l, t, r, b);
			}
			if (ImageDisabledDrawable != null)
			{
				ImageDisabledDrawable.SetBounds(l, t, r, b);
			}
			logger.Trace(() => $"svg{this.svgId} ConfigureBounds {vwidth}x{vheight}", traceEnabled);
		}


		/// <summary>
		/// Below API 23 (M), a hardware-accelerated window makes the view switch back to a software
		/// layer when attached. The layout direction is retried here too, since it may be resolved
		/// by now.
		/// </summary>
		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			if (IsHardwareAccelerated &&
				Build.VERSION.SdkInt < BuildVersionCodes.M)
			{
				SetLayerType(LayerType.Software, null);
			}
			UpdateLayoutDirection();
		}

		/// <summary>
		/// Disabled takes priority over selected, and each state applies only when its drawable
		/// exists. Pressed counts as selected only with IsHighlightOnPressedEnabled, and Selected
		/// only with IsSelectionEnabled. Activated is not considered.
		/// </summary>
		private ImageState ComputeState()
		{
			if (ImageDisabledDrawable != null && !Enabled)
			{
				return ImageState.Disabled;
			}
			if (ImageSelectedDrawable != null &&
				((Pressed && IsHighlightOnPressedEnabled) || ((Selected && IsSelectionEnabled))))
			{
				return ImageState.Selected;
			}
			return ImageState.Normal;
		}
		/// <summary>
		/// Records the state it draws, so that the Pressed and Selected setters can skip redraws
		/// that would change nothing. Nothing is drawn while the intrinsic sizes are not positive,
		/// which covers the -1 left after the drawable is cleared.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			logger.Trace(() => $"svg{this.svgId} OnDraw", traceEnabled);
			currentSvgState = ComputeState();
			var drawable = currentSvgState == ImageState.Disabled ? ImageDisabledDrawable
				: currentSvgState == ImageState.Selected ? ImageSelectedDrawable
					: imageDrawable;
			logger.Trace(() => $"svg{this.svgId} state:{currentSvgState} Draw bounds:{drawable?.Bounds.Width()}x{drawable?.Bounds.Height()}, view size:{Width}x{Height}, drawable size:{DrawableWidth}x{DrawableHeight} state:{currentSvgState} isDefaultStateDrawable:{ReferenceEquals(drawable, imageDrawable)} {this.svg} {this.svgRawResourceId}", traceEnabled);
			canvas.DrawColor(Color.Transparent);
			if (DrawableWidth > 0 && DrawableHeight > 0)
			{
				drawable?.Draw(canvas);
			}

			// Debug overlay: the view's number is drawn near the top-left corner of the clip
			// bounds, inside a save and restore pair so the canvas translation does not leak.
			if (TraceEnabled)
			{
				var text = $"{this.svgId}";
				var tp = new TextPaint()
				{
					Color = Color.Wheat,
					TextSize = 24f,
					StrokeWidth = 4
				};
				var sl = new StaticLayout(text, tp, canvas.Width, Android.Text.Layout.Alignment.AlignNormal, 1, 0,
					false);

				canvas.Save();
				var clipBounds = new Rect();
				canvas.GetClipBounds(clipBounds);
				canvas.Translate(clipBounds.Left + 10, clipBounds.Top + 20);
				sl.Draw(canvas);
				canvas.Restore();
			}
		}

		/// <summary>
		/// -1 reports that the view has no text baseline for alignment.
		/// </summary>
		public override int Baseline
		{
			get
			{
				return -1;
			}
		}

		/// <summary>
		/// Acts only on a real change, and redraws only if the resulting state differs from the
		/// last drawn one. For example, pressing a view that has no selected drawable stays Normal
		/// and causes no redraw.
		/// </summary>
		public override bool Pressed
		{
			get
			{
				return base.Pressed;
			}

			set
			{
				if (Pressed != value)
				{
					logger.Trace(() => $"svg{this.svgId} Pressed {value}", traceEnabled);
					base.Pressed = value;
					if (ComputeState() != currentSvgState)
						PostInvalidate();
				}
			}
		}

		/// <summary>
		/// Always redraws, even though ComputeState ignores the activated flag.
		/// </summary>
		public override bool Activated
		{
			get
			{
				return base.Activated;
			}

			set
			{
				base.Activated = value;
				PostInvalidate();
			}
		}
		/// <summary>
		/// Same rule as Pressed: a redraw happens only when the computed state differs from the
		/// last drawn state.
		/// </summary>
		public override bool Selected
		{
			get
			{
				return base.Selected;
			}

			set
			{
				if (Selected != value)
				{
					logger.Trace(() => $"svg{this.svgId} Selected {value}", traceEnabled);
					base.Selected = value;
					if (ComputeState() != currentSvgState)
						PostInvalidate();
				}
			}
		}


		/// <summary>
		/// Cancelling here stops any load still running from installing drawables into the disposed
		/// view. Disposed is raised only for managed disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				cancelSource.Cancel();
				Disposed?.Invoke(this, EventArgs.Empty);
			}
			base.Dispose(disposing);
		}
	}
}
