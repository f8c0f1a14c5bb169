/*
 * Resolves a XAML text key to a string from the embedded resource set, falling back to the key
 * itself when no entry exists and passing any found value through an optional converter.
 */
using Mirelor.Mobile.Translations;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Translations
{
    // You exclude the 'Extension' suffix when using in Xaml markup
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "Mirelor.Mobile.Translations.Translations";

        

        public string Text { get; set; }
        public IValueConverter Converter { get; set; }


        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return null;
            // The resource base name and the assembly holding this class must match the embedded
            // resource, or every lookup returns null.
            ResourceManager resourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            // The lookup culture is fixed here, so the device culture has no effect on which
            // resource entry is chosen.
            var uiCultureInfo = new CultureInfo("en-Us");
            var translation = resourceManager.GetString(Text, uiCultureInfo);

            // A missing key returns the key text and skips the converter. A converter returning
            // null keeps the unconverted translation.
            if (translation == null)
                translation = Text;
            else if (Converter != null)
                translation = Converter.Convert(translation, typeof(string), null, uiCultureInfo)?.ToString() ?? translation;

            return translation;
        }
    }
}
