/*
 * Implements EntryEffect on Android. When the effect is attached to an Entry's native edit text,
 * it removes the native background drawable if the element's EntryEffect has IsBorderLess set.
 * Nothing is put back on detach.
 */
using System.Linq;
using Android.Graphics.Drawables;
using Mirelor.Mobile.Android2.Effects;
using Mirelor.Mobile.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Mirelor.Mobile.Effects")]
[assembly: ExportEffect(typeof(EntryEffectAndroid), nameof(EntryEffect))]

namespace Mirelor.Mobile.Android2.Effects
{
    public class EntryEffectAndroid : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Any other control type is left untouched.
            if (!(Control is FormsAppCompatEditText) && !(Control is FormsEditText))
            {
                return;
            }

            // Reads the settings from the first EntryEffect on the element. If there is none, or
            // IsBorderLess is false, the background stays.
            var effect = Element.Effects.FirstOrDefault(e => e is EntryEffect) as EntryEffect;

            if (effect?.IsBorderLess == true)
            {
                Control.Background = null;
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
