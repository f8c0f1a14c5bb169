/*
 * Highlights a selected ExtendedViewCell. GetCellCore records the native view and its default
 * background. Each IsSelected property change flips a local flag: when the flag becomes true the
 * view is painted with SelectedBackgroundColor, and otherwise the saved background is restored.
 * The fields hold one view at a time, so the most recently built view is the one that gets
 * recoloured.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Mirelor.Mobile.Android2.CustomControls;
using Mirelor.Mobile.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedViewCell), typeof(ExtendedViewCellRenderer))]
namespace Mirelor.Mobile.Android2.CustomControls
{
    public class ExtendedViewCellRenderer : ViewCellRenderer
    {
        Android.Views.View _cellCore;
        Drawable _unselectedBackground;
        bool _selected = false;

        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            _cellCore = base.GetCellCore(item, convertView, parent, context);

            // A freshly built or recycled view starts out unselected.
            _selected = false;
            _unselectedBackground = _cellCore.Background;

            return _cellCore;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnCellPropertyChanged(sender, args);

            if (args.PropertyName == "IsSelected")
            {
                // The flag is toggled rather than read from the cell, so this relies on IsSelected
                // changes alternating between select and deselect.
                _selected = !_selected;

                if (_selected)
                {
                    var cell = sender as ExtendedViewCell;
                    _cellCore.SetBackgroundColor(cell.SelectedBackgroundColor.ToAndroid());
                }
                else
                {
                    _cellCore.SetBackground(_unselectedBackground);
                }
            }
        }
    }
}
