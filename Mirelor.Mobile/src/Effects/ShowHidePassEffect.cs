/*
 * A routing effect, found by its base-constructor name, that carries one text setting.
 */
using Xamarin.Forms;

namespace Mirelor.Mobile.Effects
{
    public class ShowHidePassEffect : RoutingEffect
    {
        public string EntryText { get; set; }

        public ShowHidePassEffect() : base("Mirelor.Mobile.Effects.ShowHidePassEffect")
        {
        }
    }
}
