/*
 * Offsets the page's root layout below the top screen edge each time it appears, using the iOS
 * safe-area top inset or a fixed 30 units on Android.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoodbyePage : Framework.BaseView
    {
        public GoodbyePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Thickness GetMargin()
            {
                var runtimePlatform = Device.RuntimePlatform;
                switch (runtimePlatform)
                {
                    case "iOS":
                        // Only the top inset is kept, so content clears the status-bar area while
                        // the other edges stay flush.
                        var (_, top, _, _) = On<global::Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
                        return new Thickness(0, top, 0, 0);
                    case "Android":
                        return new Thickness(0, 30, 0, 0);
                }

                // Any other platform reaches this throw, so the page fails as it appears there.
                throw new System.PlatformNotSupportedException();
            }

            base.OnAppearing();
            RootLayout.Margin = GetMargin();
        }
    }
}
