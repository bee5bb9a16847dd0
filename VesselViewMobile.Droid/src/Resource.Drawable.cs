#pragma warning disable 1591

namespace VesselViewMobile.Droid
{
	public partial class Resource
	{
		/// <summary>
		/// The drawables the code draws with. The images themselves are not in the repository, so
		/// each id stands for a blank placeholder on this machine.
		/// </summary>
		public partial class Drawable
		{
			public const int abc_list_selector_disabled_holo_dark = 2131230800;

			public const int abc_list_selector_disabled_holo_light = 2131230801;

			public const int backgroundTimer = 2131230850;

			public const int ic_check_circle_inverted = 2131230900;

			public const int ic_red_notification = 2131230901;

			public const int img_needel = 2131230950;

			public const int img_speedometer = 2131230951;

			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
