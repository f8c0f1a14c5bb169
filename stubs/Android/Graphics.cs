// Stand-in for Mono.Android's Android.Graphics, Android.Text.Method, Android.Views and
// Android.Widget members the app's renderers and effects use. Nothing draws.
using System;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { Argb = argb; }
        public int Argb { get; }
    }

    public class PorterDuff
    {
        public enum Mode { Clear, Src, Dst, SrcOver, SrcIn, SrcAtop, Multiply, Screen }
    }

    public class Rect
    {
        public int Left, Top, Right, Bottom;
        public int Width() => Right - Left;
    }
}

namespace Android.Graphics.Drawables
{
    public enum ShapeType { Rectangle, Oval, Line, Ring }

    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; set; } = new Rect();
        /// <summary>
        /// SetColorFilter does nothing in this stub, whereas Android tints the drawable with the
        /// color and mode.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    public class GradientDrawable : Drawable
    {
        public void SetShape(ShapeType shape) { }
        public void SetColor(Color color) { }
        public void SetStroke(int width, Color color) { }
        public void SetCornerRadius(float radius) { }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod { }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Views
{
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        public View() { }
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public Drawable Background { get; set; }
        public int PaddingTop { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>The right edge in pixels, relative to the parent, as the last layout put it.</summary>
        public int Right { get; set; }
        public IViewParent Parent { get; set; }
        IOnTouchListener touchListener;

        public void SetBackground(Drawable background) { Background = background; }
        /// <summary>
        /// SetBackgroundColor ignores the color and sets a plain Drawable, whereas Android sets a
        /// ColorDrawable of that color.
        /// </summary>
        public void SetBackgroundColor(Color color) { Background = new Drawable(); }
        /// <summary>
        /// SetPadding keeps only the top and bottom padding, whereas Android stores all four sides.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { PaddingTop = top; PaddingBottom = bottom; }
        public void SetOnTouchListener(IOnTouchListener listener) { touchListener = listener; }

        /// <summary>A touch on this view: its touch listener has it first; true when it is handled.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => touchListener?.OnTouch(this, e) == true;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public class ViewGroup : View, IViewParent
    {
        public ViewGroup(Context context) : base(context) { }
        /// <summary>
        /// RequestDisallowInterceptTouchEvent does nothing here, whereas Android's ViewGroup keeps
        /// the flag and passes it up to its parent.
        /// </summary>
        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, HoverMove = 7, Scroll = 8 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; private set; }
        public float RawX { get; private set; }
        public float RawY { get; private set; }

        /// <summary>A touch at (x, y) on the screen.</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { Action = action, RawX = x, RawY = y };
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        /// <summary>
        /// The touch slop is fixed at 8 pixels here, whereas Android scales it by the screen
        /// density.
        /// </summary>
        public int ScaledTouchSlop { get; } = 8;
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();
    }

    [Flags]
    public enum WindowManagerFlags { None = 0, Fullscreen = 0x400, DrawsSystemBarBackgrounds = int.MinValue }

    public class WindowManagerLayoutParams
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public class Window
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public void AddFlags(WindowManagerFlags flags) { Attributes.Flags |= flags; }
        /// <summary>
        /// SetStatusBarColor does nothing here, whereas Android colors the status bar.
        /// </summary>
        public void SetStatusBarColor(Color color) { }
    }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Graphics.Drawables;
    using Android.Text.Method;
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        readonly Drawable[] drawables = new Drawable[4];
        public ITransformationMethod TransformationMethod { get; set; }
        public int EndDrawableResource { get; private set; }

        /// <summary>
        /// The start, top and bottom arguments are ignored and no resource is loaded for the end
        /// one, whereas Android loads all four drawables from their resource ids.
        /// </summary>
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
            EndDrawableResource = end;
            // The device's drawables are 24 dp icons.
            drawables[2] = end == 0 ? null : new Drawable { Bounds = new Graphics.Rect { Right = (int)(24 * Context.Resources.DisplayMetrics.Density) } };
        }

        public Drawable[] GetCompoundDrawables() => drawables;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class CompoundButton : View
    {
        public CompoundButton(Context context) : base(context) { }
        bool isChecked;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Drawable TrackDrawable { get; } = new Drawable();
        public Drawable ThumbDrawable { get; } = new Drawable();
        public void SetThumbResource(int resId) { }
    }
}
