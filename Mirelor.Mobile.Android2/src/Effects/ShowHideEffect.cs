/*
 * Adds a show/hide toggle to a password field. Attaching the effect puts the show icon in the end
 * compound-drawable slot and installs a touch listener. When a finger lifts over that icon, the
 * listener switches between masked and plain text and swaps the icon. The listener keeps no state
 * of its own; it reads the current mode from the edit text's TransformationMethod.
 */
using System;
using Android.Views;
using View = Android.Views.View;
using Android.Widget;
using Mirelor.Mobile.Android2.Effects;
using Mirelor.Mobile.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(ShowHideEffectAndroid), nameof(ShowHidePassEffect))]

namespace Mirelor.Mobile.Android2.Effects
{
    public class ShowHideEffectAndroid : PlatformEffect
    {
        protected override void OnAttached()
        {
            ConfigureControl();
        }

        void ConfigureControl()
        {
            // The cast assumes the control is an EditText and throws for any other control.
            var control = (EditText)Control;

            // The relative end slot is index 2, the right, in GetCompoundDrawables for a
            // left-to-right layout; the listener reads that index.
            control.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.show, 0);
            control.SetOnTouchListener(new OnDrawableTouchListener());
        }

        protected override void OnDetached()
        {
        }
    }

    public class OnDrawableTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            if (v is EditText && e.Action == MotionEventActions.Up)
            {
                EditText editText = (EditText)v;

                // Counts as a tap on the icon when the lift is within the icon's width of the
                // right edge. For example, with Right at 1000 and an icon 48 px wide, a lift at x
                // 952 or beyond toggles.
                if (e.RawX >= (editText.Right - editText.GetCompoundDrawables()[2].Bounds.Width()))
                {
                    // A null method means the text is currently shown, so it is masked again and
                    // the show icon returns.
                    if (editText.TransformationMethod == null)
                    {
                        editText.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;

                        editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.show, 0);
                    }
                    else
                    {
                        editText.TransformationMethod = null;

                        editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.hide, 0);
                    }
                    // Returning true consumes the lift so the edit text does not handle it as
                    // well; every other touch returns false and is processed normally.
                    return true;
                }
            }

            return false;
        }
    }

}
