/*
 * A routing effect whose OnTouchAction raises TouchAction with the given element and arguments.
 * Nothing happens if no handler is attached.
 */
using TouchTracking;
using Xamarin.Forms;

namespace Mirelor.Mobile.Effects
{
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("Mirelor.Mobile.Effects.TouchEffect")
        {

        }
        public bool Capture { set; get; }

        public event TouchActionEventHandler TouchAction;

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
