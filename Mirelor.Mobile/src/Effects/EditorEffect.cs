/*
 * A routing effect found by the name passed to its base constructor. It carries three plain,
 * non-bindable settings.
 */
using Xamarin.Forms;

namespace Mirelor.Mobile.Effects
{
    public class EditorEffect : RoutingEffect
    {
        public EditorEffect() : base("Mirelor.Mobile.Effects.EditorEffect")
        {

        }

        public int LinesCount { get; set; }

        public bool IsToHideKeyBoardView { get; set; }

        public bool IsExpandable { get; set; }


    }
}
