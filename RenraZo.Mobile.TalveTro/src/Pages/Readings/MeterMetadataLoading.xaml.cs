/*
 * Code-behind for a XAML page that is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeterMetadataLoading
    {
        public MeterMetadataLoading()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
