/*
 * Colours the native switch of a CustomSwitch. The track is tinted with the element's on or off
 * colour. The thumb gets either a named drawable resource or a colour tint. A CheckedChange
 * handler keeps the track colour and the element's IsToggled in step with the native state. Setup
 * runs only when there was no previous element, and Dispose removes the handler.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Mirelor.Mobile.CustomControls;
using Mirelor.Mobile.Android2.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using Android.Graphics.Drawables;
using Android.Graphics;
using Resource = Mirelor.Mobile.Android2.Resource;

[assembly: ExportRenderer(typeof(CustomSwitch), typeof(CustomSwitchRenderer))]
namespace Mirelor.Mobile.Android2.CustomControls
{
    public class CustomSwitchRenderer : Xamarin.Forms.Platform.Android.SwitchRenderer
    {

        /// <summary>
        /// Element cached on first attach; OnCheckedChange reads its on and off colours from it.
        /// </summary>
        CustomSwitch view;

        public CustomSwitchRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null && e.NewElement != null)
            {
                view = (CustomSwitch)Element;
                // Below Jelly Bean, or with no native control, nothing is styled and no handler is
                // added.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBean && Control != null)
                {
                    if (Control.Checked)
                    {
                        // SrcAtop paints the colour only where the track drawable already has
                        // pixels, so its shape is kept.
                        this.Control.TrackDrawable.SetColorFilter(view.SwitchOnColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

                    }
                    else
                    {
                        Control.TrackDrawable.SetColorFilter(view.SwitchOffColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

                    }

                    Control.CheckedChange += OnCheckedChange;

                    UpdateSwitchThumbImage(view);

                }
            }
        }

        private void UpdateSwitchThumbImage(CustomSwitch view)
        {
            if (!string.IsNullOrEmpty(view.SwitchThumbImage))
            {
                // Drawable resource fields are named without an extension, so "thumb.png" becomes
                // "thumb". The stripped name is also written back to the element.
                view.SwitchThumbImage = view.SwitchThumbImage.Replace(".jpg", "").Replace(".png", "");
                // Looks up the generated Resource.Drawable field by name through reflection. If no
                // field has that name, GetField returns null and the GetValue call throws.
                int resourceID = (int)typeof(Resource.Drawable).GetField(view.SwitchThumbImage).GetValue(null);
                Control.SetThumbResource(resourceID);
            }
            else
            {
                // Used only when no image name is set. Multiply tints the existing thumb drawable
                // with the colour.
                this.Control.ThumbDrawable.SetColorFilter(view.SwitchThumbColor.ToAndroid(), PorterDuff.Mode.Multiply);
            }
        }

        void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (Control.Checked)
            {
                this.Control.TrackDrawable.SetColorFilter(view.SwitchOnColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

            }
            else
            {
                Control.TrackDrawable.SetColorFilter(view.SwitchOffColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

            }
            // Pushes the native state to the bindable IsToggled property so the shared element and
            // its bindings see the change.
            Element.SetValueFromRenderer(Xamarin.Forms.Switch.IsToggledProperty, Control.Checked);
        }

        /// <summary>
        /// Unhooks the handler so the disposed renderer is no longer called. A renderer without a
        /// control has none to unhook.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Control != null)
                Control.CheckedChange -= OnCheckedChange;
            base.Dispose(disposing);
        }

    }
}
