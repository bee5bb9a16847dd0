/*
 * Installs the Android color factory and logger only when none are set, so earlier custom choices
 * are kept.
 */
using XamSvg.Shared.Cross;
using XamSvg.Shared;
using XamSvg.Platform;

namespace XamSvg
{
	public static class Setup
	{
		public static void InitSvgLib()
		{
			if (CxColor.CreateColor == null)
				CxColor.CreateColor = () => new AndroidColor();
			
			if (!Config.HasNativeLogger)
				Config.NativeLogger = new LoggerImpl();
		}
	}
}
