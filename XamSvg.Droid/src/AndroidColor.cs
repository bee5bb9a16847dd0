/*
 * Empty Android implementation of IColor, which Setup installs as the color factory.
 */
using XamSvg.Shared.Cross;
using Android.Graphics;

namespace XamSvg
{
	public class AndroidColor : IColor
	{
	}
}
