/*
 * Looks up Text as a key in the app's resources for the current UI culture, returning the key
 * itself when no translation exists and an empty string when Text is null.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace Briteria.UserInterface.Helpers
{
    public class TranslateExtension
    {
        const string ResourceId = "Briteria.UserInterface.AppResources";

        /// <summary>
        /// Lazy creates the ResourceManager once, on the first lookup.
        /// </summary>
        static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            var ci = CultureInfo.CurrentUICulture;

            var translation = resmgr.Value.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text;
            }

            return translation;
        }
    }
}
