/*
 * A StackLayout view whose children are declared in compiled XAML and built by its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeterMetadataError : StackLayout
    {
        public MeterMetadataError()
        {
            // Builds the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
