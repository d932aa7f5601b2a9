/*
 * Sets a top margin on the page's root layout each time the page appears, taken from the iOS safe
 * area or a fixed Android value.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MigrationInProgressPage
    {
        public MigrationInProgressPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Thickness GetMargin()
            {
                // iOS uses the top safe-area inset reported for this page. Android uses a fixed
                // 30-unit offset. Any other platform throws PlatformNotSupportedException, so
                // OnAppearing fails there.
                return DeviceInfo.Platform switch
                {
                    var platform when platform == DevicePlatform.iOS =>
                        new Thickness(0,
                            this.On<iOS>().SafeAreaInsets().Top,
                            0,
                            0),
                    var platform when platform == DevicePlatform.Android =>
                        new Thickness(0, 30, 0, 0),
                    _ => throw new System.PlatformNotSupportedException()
                };

            }

            base.OnAppearing();
            // This runs after the base call on every appearance and replaces any margin RootLayout
            // already had.
            RootLayout.Margin = GetMargin();

        }
    }
}
