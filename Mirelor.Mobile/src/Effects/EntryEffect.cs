/*
 * A routing effect for entries, found by its base-constructor name. It has a plain borderless flag
 * and an attached text alignment that any bindable object can hold.
 */
using Xamarin.Forms;

namespace Mirelor.Mobile.Effects
{
    public class EntryEffect : RoutingEffect
    {
        public EntryEffect() : base("Mirelor.Mobile.Effects.EntryEffect")
        {
        }

        public bool IsBorderLess { get; set; }

        /// <summary>
        /// This is an attached property, so its value lives on the view passed to the static
        /// accessors, not on the effect. It reads as Start until set.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty =
         BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(EntryEffect), TextAlignment.Start, BindingMode.Default);

        public static TextAlignment GetHorizontalTextAlignment(BindableObject view)
        {
            return (TextAlignment)view.GetValue(HorizontalTextAlignmentProperty);
        }

        public static void SetHorizontalTextAlignment(BindableObject view, TextAlignment value)
        {
            view.SetValue(HorizontalTextAlignmentProperty, value);
        }
    }
}
