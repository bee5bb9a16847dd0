#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("XamSvg.Resource", IsApplication=false)]

namespace XamSvg
{
	
	
	/// <summary>
	///  Helper class that handles access to both Resource and Assets.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		/// <summary>
		/// Resource ids are refreshed when the class is first used, so the constants below may be
		/// replaced at run time.
		/// </summary>
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Attribute
		{
			
			// aapt resource value: 0x7f030000
			public static int colorMapping = 2130771968;
			
			// aapt resource value: 0x7f030001
			public static int colorMappingDisabled = 2130771969;
			
			// aapt resource value: 0x7f030002
			public static int colorMappingSelected = 2130771970;
			
			// aapt resource value: 0x7f030003
			public static int fillMode = 2130771971;
			
			// aapt resource value: 0x7f030004
			public static int loadAsync = 2130771972;
			
			// aapt resource value: 0x7f030005
			public static int svg = 2130771973;
			
			// aapt resource value: 0x7f030006
			public static int traceEnabled = 2130771974;
			
			/// <summary>
			/// Updating here as well covers code that reads Attribute before the outer class.
			/// </summary>
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f040000
			public static int fill = 2130837504;
			
			// aapt resource value: 0x7f040001
			public static int fit = 2130837505;
			
			// aapt resource value: 0x7f040002
			public static int fit_crop = 2130837506;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Styleable
		{
			
			// aapt resource value: { 0x01010119,0x0101031f,0x01010512,0x7f030000,0x7f030001,0x7f030002,0x7f030003,0x7f030004,0x7f030005,0x7f030006 }
			public static int[] SvgImageView = new int[] {
					16842927,
					16843038,
					16843754,
					2130771968,
					2130771969,
					2130771970,
					2130771971,
					2130771972,
					2130771973,
					2130771974};
			
			// aapt resource value: 1
			public static int SvgImageView_android_adjustViewBounds = 1;
			
			// aapt resource value: 2
			public static int SvgImageView_android_autoMirrored = 2;
			
			// aapt resource value: 0
			public static int SvgImageView_android_gravity = 0;
			
			// aapt resource value: 3
			public static int SvgImageView_colorMapping = 3;
			
			// aapt resource value: 4
			public static int SvgImageView_colorMappingDisabled = 4;
			
			// aapt resource value: 5
			public static int SvgImageView_colorMappingSelected = 5;
			
			// aapt resource value: 6
			public static int SvgImageView_fillMode = 6;
			
			// aapt resource value: 7
			public static int SvgImageView_loadAsync = 7;
			
			// aapt resource value: 8
			public static int SvgImageView_svg = 8;
			
			// aapt resource value: 9
			public static int SvgImageView_traceEnabled = 9;
			
			static Styleable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
	}
}
#pragma warning restore 1591
