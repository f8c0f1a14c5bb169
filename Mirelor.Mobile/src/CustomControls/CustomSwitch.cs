/*
 * Adds four values to Xamarin.Forms' Switch. Each is a static BindableProperty with a CLR wrapper
 * that reads and writes it through GetValue and SetValue, so styles, bindings and code all reach
 * the same stored value.
 */
using Xamarin.Forms;

namespace Mirelor.Mobile.CustomControls
{
    /// <summary>
    /// A switch whose track colours and thumb (a colour or a drawable's name) the platform
    /// renderer applies.
    /// </summary>
    public class CustomSwitch : Switch
    {
        /// <summary>
        /// Color.Default as the default keeps an unset colour apart from any real one, since its
        /// IsDefault is true.
        /// </summary>
        public static readonly BindableProperty SwitchOnColorProperty =
            BindableProperty.Create(nameof(SwitchOnColor), typeof(Color), typeof(CustomSwitch), Color.Default);

        public static readonly BindableProperty SwitchOffColorProperty =
            BindableProperty.Create(nameof(SwitchOffColor), typeof(Color), typeof(CustomSwitch), Color.Default);

        public static readonly BindableProperty SwitchThumbColorProperty =
            BindableProperty.Create(nameof(SwitchThumbColor), typeof(Color), typeof(CustomSwitch), Color.Default);

        /// <summary>
        /// The default is the empty string rather than null, so reading SwitchThumbImage gives
        /// empty until a value is assigned.
        /// </summary>
        public static readonly BindableProperty SwitchThumbImageProperty =
            BindableProperty.Create(nameof(SwitchThumbImage), typeof(string), typeof(CustomSwitch), string.Empty);

        /// <summary>
        /// Each wrapper must pass the same BindableProperty that was registered under its nameof
        /// name, because bindings look the property up by that name.
        /// </summary>
        public Color SwitchOnColor
        {
            get => (Color)GetValue(SwitchOnColorProperty);
            set => SetValue(SwitchOnColorProperty, value);
        }

        public Color SwitchOffColor
        {
            get => (Color)GetValue(SwitchOffColorProperty);
            set => SetValue(SwitchOffColorProperty, value);
        }

        public Color SwitchThumbColor
        {
            get => (Color)GetValue(SwitchThumbColorProperty);
            set => SetValue(SwitchThumbColorProperty, value);
        }

        public string SwitchThumbImage
        {
            get => (string)GetValue(SwitchThumbImageProperty);
            set => SetValue(SwitchThumbImageProperty, value);
        }
    }
}
