/*
 * An entry with four bindable appearance settings: border color, border width, corner radius and a
 * curved-corners flag. Each typed property only reads or writes the value kept in its
 * BindableProperty, so bindings and styles see the same value. The class draws nothing itself.
 */
using Xamarin.Forms;

namespace Mirelor.Mobile.CustomControls
{
    public class CustomEntry : Entry
    {
        /// <summary>
        /// Defaults to Gray until it is set or bound.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomEntry), Color.Gray);
        /// <summary>
        /// Device.OnPlatform takes its arguments in iOS, Android, Windows Phone order. The default
        /// is therefore 1 on iOS and 2 on the other two platforms. It is evaluated once, when the
        /// static field initializes.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(CustomEntry), Device.OnPlatform(1, 2, 2));
        /// <summary>
        /// By the same iOS, Android, Windows Phone order, the default radius is 6 on iOS and 7
        /// elsewhere.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(CustomEntry), Device.OnPlatform(6d, 7d, 7d));
        public static readonly BindableProperty IsCurvedCornersEnabledProperty =
            BindableProperty.Create(nameof(IsCurvedCornersEnabled), typeof(bool), typeof(CustomEntry), true);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
        public bool IsCurvedCornersEnabled
        {
            get => (bool)GetValue(IsCurvedCornersEnabledProperty);
            set => SetValue(IsCurvedCornersEnabledProperty, value);
        }
    }
}
