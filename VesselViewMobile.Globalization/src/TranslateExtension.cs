/*
 * A XAML markup extension that turns the resource key in Text into a localized string for the
 * culture that the platform's ILocalize service reports, optionally wrapped with Prepend and
 * Append text and upper-cased.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.Globalization
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "VesselViewMobile.Globalization.Resx.AppResources";
        /// <summary>
        /// All instances share this manager, which the first constructor call creates, so
        /// ProvideValue depends on a constructor having run.
        /// </summary>
        static ResourceManager _resourceManager;

        public TranslateExtension()
        {
            // Each instance reads the culture once, at construction, so later culture changes
            // reach only extensions created afterwards.
            ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            if (_resourceManager == null)
            {
                _resourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            }
        }

        public string Text { get; set; }

        public Boolean UpperValue { get; set; }

        public string Append { get; set; }

        public string Prepend { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // If no text is set, don't attempt to load a translation
            if (Text == null)
            {
                return "";
            }
            var translation = _resourceManager.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text; // falls back to the key, which is then displayed to the user
            }

            // Whitespace-only Prepend or Append is skipped, so Prepend " " adds nothing.
            if (!String.IsNullOrWhiteSpace(Prepend))
            {
                translation = Prepend + translation;
            }

            if (!String.IsNullOrWhiteSpace(Append))
            {
                translation += Append;
            }

            if (UpperValue)
            {
                // ToUpper uses the current thread culture, not ci.
                return translation.ToUpper();
            }
            else
            {
                return translation;
            }
        }
    }
}
