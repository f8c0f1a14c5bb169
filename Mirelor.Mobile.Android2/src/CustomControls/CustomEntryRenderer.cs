/*
 * Draws the Android side of CustomEntry. When an element is attached, it can replace the native
 * background with a rounded rectangle built from the element's background, border and corner
 * settings, and it then widens the horizontal padding to 12 dp. DpToPixels converts
 * density-independent values to device pixels through the context's display metrics, so the radius
 * and the padding scale with screen density.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Mirelor.Mobile.CustomControls;
using Mirelor.Mobile.Android2.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
namespace Mirelor.Mobile.Android2.CustomControls
{
    public class CustomEntryRenderer : EntryRenderer
    {
        Context context;
        public CustomEntryRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var view = (CustomEntry)Element;
                // Without curved corners the native background is kept, and only the padding below
                // changes.
                if (view.IsCurvedCornersEnabled)
                {
                    GradientDrawable gradientDrawable = new GradientDrawable();
                    gradientDrawable.SetShape(ShapeType.Rectangle);
                    gradientDrawable.SetColor(view.BackgroundColor.ToAndroid());
                    gradientDrawable.SetStroke(view.BorderWidth, view.BorderColor.ToAndroid());
                    // CornerRadius is given in dp and converted here. For example, 8 dp on a
                    // screen of density 2.0 becomes a 16 px radius.
                    gradientDrawable.SetCornerRadius(DpToPixels(this.Context, Convert.ToSingle(view.CornerRadius)));
                    Control.SetBackground(gradientDrawable);
                }
                // Only the left and right padding are set. Top and bottom are read back from the
                // control, so they stay as they were.
                Control.SetPadding((int)DpToPixels(this.Context, 12), Control.PaddingTop,
                         (int)DpToPixels(this.Context, 12), Control.PaddingBottom);
            }
        }

        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
