/*
 * Lets a CustomListView inside a scrolling parent keep vertical drags. OnInterceptTouchEvent sees
 * each touch before the list's children do and records the raw Y of the down event. Once a move
 * has travelled more than 5 px from that point, it asks the parent to stop intercepting, and on
 * lift it lets the parent intercept again. The base interception result is returned in every case.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Mirelor.Mobile.Android2.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;

[assembly: ExportRenderer(typeof(Mirelor.Mobile.CustomControls.CustomListView), typeof(CustomListViewRenderer))]
namespace Mirelor.Mobile.Android2.CustomControls
{
    public class CustomListViewRenderer : ListViewRenderer
    {
        private int mSlop;
        /// <summary>
        /// Raw screen Y of the last down event, used as the origin for measuring move distance.
        /// </summary>
        private float mDownY;
        public CustomListViewRenderer(Context context) : base(context)
        {
            var configuration = ViewConfiguration.Get(context);
            mSlop = configuration.ScaledTouchSlop;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
        }
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {

                case MotionEventActions.Down:
                    mDownY = ev.RawY; // Remember location of down touch
                    break;
                case MotionEventActions.Up:
                    Parent.RequestDisallowInterceptTouchEvent(false); // Pass up event to listview
                    break;
                case MotionEventActions.Move:
                    // For example, a down at 300 and a move at 307 give a distance of 7, which is
                    // more than 5, so the parent stops taking the gesture. Upward moves count too,
                    // because the absolute value is used.
                    float diffY = ev.RawY - mDownY;
                    if (System.Math.Abs(diffY) > 5)
                        Parent.RequestDisallowInterceptTouchEvent(true); // Do not pass move event to listview
                    break;

                // These actions leave the parent's interception setting as it was.
                case MotionEventActions.Cancel: break;
                case MotionEventActions.Outside: break;
                case MotionEventActions.PointerDown: break;
                case MotionEventActions.PointerUp: break;
                case MotionEventActions.HoverMove: break;
                case MotionEventActions.Scroll: break;
            }
            return base.OnInterceptTouchEvent(ev);
        }


    }
}
