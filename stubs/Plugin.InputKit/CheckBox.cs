// Stand-in for Plugin.InputKit (not served by NuGet here): a check box with the properties the
// app's XAML sets; tapping it toggles IsChecked and runs CheckChangedCommand.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class CheckBox : StackLayout
    {
        public enum CheckType { Box, Check, Cross, Star, Material }

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox), null);
        public static readonly BindableProperty CheckChangedCommandProperty =
            BindableProperty.Create(nameof(CheckChangedCommand), typeof(ICommand), typeof(CheckBox), null);
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CheckBox), null);

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand CheckChangedCommand { get => (ICommand)GetValue(CheckChangedCommandProperty); set => SetValue(CheckChangedCommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public double TextFontSize { get; set; }
        public double BoxSizeRequest { get; set; }
        public float CornerRadius { get; set; }
        public CheckType Type { get; set; }
        public Color Color { get; set; }
        public Color BorderColor { get; set; }

        /// <summary>
        /// Only a tap gesture is added and no box or label child is created, so nothing is drawn,
        /// unlike the InputKit control.
        /// </summary>
        public CheckBox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Toggle();
            GestureRecognizers.Add(tap);
        }

        /// <summary>What a tap on the box does.</summary>
        public void Toggle()
        {
            IsChecked = !IsChecked;
            if (CheckChangedCommand?.CanExecute(CommandParameter) == true)
                CheckChangedCommand.Execute(CommandParameter);
        }
    }
}
