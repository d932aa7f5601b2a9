// Stands in for XamEffects: the touch colour and tap command attached to any view; the device host runs Commands.GetTap on a tap.
using System.Windows.Input;
using Xamarin.Forms;

namespace XamEffects
{
    /// <summary>
    /// Setting Color here attaches no effect, so no touch highlight appears, unlike XamEffects,
    /// which adds a platform effect to the view.
    /// </summary>
    public static class TouchEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(TouchEffect), Color.Default);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);
    }

    public static class Commands
    {
        public static readonly BindableProperty TapProperty =
            BindableProperty.CreateAttached("Tap", typeof(ICommand), typeof(Commands), null);

        public static readonly BindableProperty TapParameterProperty =
            BindableProperty.CreateAttached("TapParameter", typeof(object), typeof(Commands), null);

        public static ICommand GetTap(BindableObject view) => (ICommand)view.GetValue(TapProperty);

        public static void SetTap(BindableObject view, ICommand value) => view.SetValue(TapProperty, value);

        public static object GetTapParameter(BindableObject view) => view.GetValue(TapParameterProperty);

        public static void SetTapParameter(BindableObject view, object value) => view.SetValue(TapParameterProperty, value);
    }
}
