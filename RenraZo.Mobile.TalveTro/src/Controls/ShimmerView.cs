/*
 * Shows a bindable View as its content, but only when running on iOS; on other platforms this
 * class leaves Content unset. Its three bindable properties are registered in the static
 * constructor, with IsShimmering defaulting to true and ShimmeringSpeed to 100.0, both two-way.
 */
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Controls
{
    public class ShimmerView : ContentView
    {
        public static readonly BindableProperty IsShimmeringProperty;
        public static readonly BindableProperty ViewProperty;
        public static readonly BindableProperty ShimmeringSpeedProperty;

        static ShimmerView()
        {
            IsShimmeringProperty = BindableProperty.Create(
                "IsShimmering",
                typeof(bool),
                typeof(ShimmerView),
                true,
                BindingMode.TwoWay
            );

            ViewProperty = BindableProperty.Create(
                "View",
                typeof(View),
                typeof(ShimmerView),
                null,
                BindingMode.TwoWay,
                propertyChanged: ViewPropertyChanged
            );

            ShimmeringSpeedProperty = BindableProperty.Create(
                "ShimmeringSpeed",
                typeof(double),
                typeof(ShimmerView),
                100.0,
                BindingMode.TwoWay
            );
        }

        public bool IsShimmering
        {
            get => (bool)GetValue(IsShimmeringProperty);
            set => SetValue(IsShimmeringProperty, value);
        }

        private static void ViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // On any platform other than iOS the new view is dropped here, so View never reaches
            // Content.
            if (Device.RuntimePlatform != "iOS") return;
            ((ShimmerView)bindable).Content = (View)newValue;
        }
        public View View
        {
            get => (View)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public double ShimmeringSpeed
        {
            get => (double)GetValue(ShimmeringSpeedProperty);
            set => SetValue(ShimmeringSpeedProperty, value);
        }

        public ShimmerView()
        {
            if (Device.RuntimePlatform != "iOS") return;
            // At construction, View still holds its default of null, so on iOS Content starts
            // empty until ViewPropertyChanged assigns the bound view.
            Content = View;
        }
    }
}
