// Stands in for Syncfusion's SfTextInputLayout: a ContentView whose content is the input view, with a hint and an error text.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public class LabelStyle : BindableObject
    {
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(LabelStyle));

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(LabelStyle), -1d);

        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    /// <summary>
    /// Hint, error text and the colours are only stored in this stub. No floating hint or error
    /// line is drawn around the input, unlike Syncfusion's layout, which shows them around its
    /// InputView.
    /// </summary>
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty = Create<string>(nameof(Hint), null);
        public static readonly BindableProperty HasErrorProperty = Create<bool>(nameof(HasError), false);
        public static readonly BindableProperty ErrorTextProperty = Create<string>(nameof(ErrorText), null);
        public static readonly BindableProperty ErrorColorProperty = Create<Color>(nameof(ErrorColor), Color.Default);
        public static readonly BindableProperty FocusedColorProperty = Create<Color>(nameof(FocusedColor), Color.Default);
        public static readonly BindableProperty UnfocusedColorProperty = Create<Color>(nameof(UnfocusedColor), Color.Default);
        public static readonly BindableProperty ContainerBackgroundColorProperty = Create<Color>(nameof(ContainerBackgroundColor), Color.Default);
        public static readonly BindableProperty InputViewPaddingProperty = Create<Thickness>(nameof(InputViewPadding), default(Thickness));
        public static readonly BindableProperty HintLabelStyleProperty = Create<LabelStyle>(nameof(HintLabelStyle), null);

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public Color ErrorColor { get => (Color)GetValue(ErrorColorProperty); set => SetValue(ErrorColorProperty, value); }
        public Color FocusedColor { get => (Color)GetValue(FocusedColorProperty); set => SetValue(FocusedColorProperty, value); }
        public Color UnfocusedColor { get => (Color)GetValue(UnfocusedColorProperty); set => SetValue(UnfocusedColorProperty, value); }
        public Color ContainerBackgroundColor { get => (Color)GetValue(ContainerBackgroundColorProperty); set => SetValue(ContainerBackgroundColorProperty, value); }
        public Thickness InputViewPadding { get => (Thickness)GetValue(InputViewPaddingProperty); set => SetValue(InputViewPaddingProperty, value); }
        public LabelStyle HintLabelStyle { get => (LabelStyle)GetValue(HintLabelStyleProperty); set => SetValue(HintLabelStyleProperty, value); }

        /// <summary>The entry the user types in; it is this layout's content.</summary>
        public View InputView
        {
            get => Content;
            set => Content = value;
        }

        private static BindableProperty Create<T>(string name, T defaultValue) =>
            BindableProperty.Create(name, typeof(T), typeof(SfTextInputLayout), defaultValue);
    }
}
