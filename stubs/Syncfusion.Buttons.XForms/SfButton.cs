// Stands in for Syncfusion's SfButton: a ContentView (the app puts its own content in every button) that runs its Command when clicked.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfButton));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SfButton));

        /// <summary>
        /// CornerRadius and EnableRippleEffect are only stored here and change nothing on screen,
        /// while Syncfusion's SfButton uses them for its rounded corners and its touch ripple.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfButton), default(Thickness));

        public static readonly BindableProperty EnableRippleEffectProperty =
            BindableProperty.Create(nameof(EnableRippleEffect), typeof(bool), typeof(SfButton), true);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public bool EnableRippleEffect
        {
            get => (bool)GetValue(EnableRippleEffectProperty);
            set => SetValue(EnableRippleEffectProperty, value);
        }

        public event EventHandler Clicked;

        /// <summary>A tap on the button: raises Clicked and runs the Command when it can execute.</summary>
        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            Clicked?.Invoke(this, EventArgs.Empty);
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
        }
    }
}
