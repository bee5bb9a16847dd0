/*
 * Supplies PdfSharpCore with the Oswald fonts bundled in the app's assets. ResolveTypeface maps
 * any requested family to a font file name, and GetFont loads that file's bytes from the assets
 * fonts folder.
 */
using PdfSharpCore.Fonts;
using System.IO;
using Android.App;

namespace VesselViewMobile.Droid.Renderers
{
    public class AndroidFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // The family name is ignored. Bold, italic or not, gets Oswald-Bold.ttf, while italic
            // alone falls through to the regular Oswald.ttf.
            if (isBold && isItalic)
                return new FontResolverInfo("Oswald-Bold.ttf");

            if (isBold)
                return new FontResolverInfo("Oswald-Bold.ttf");

            return new FontResolverInfo("Oswald.ttf");

        }


        public byte[] GetFont(string faceName)
        {
            using (var ms = new MemoryStream())
            {
                // faceName is the file name returned by ResolveTypeface, so this opens
                // assets/fonts/Oswald.ttf or assets/fonts/Oswald-Bold.ttf.
                using (Stream stream = Application.Context.Assets.Open("fonts/" + faceName))
                {
                    stream.CopyTo(ms);
                    ms.Position = 0;
                    return ms.ToArray();
                }
            }
        }

        public string DefaultFontName
        {
            get { return "Oswald"; }
        }
    }
}
