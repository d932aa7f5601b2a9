/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConventionalMeterActionPanel : ContentView
    {
        public ConventionalMeterActionPanel()
        {
            // Builds the controls declared in the XAML; they cannot be used before this call.
            InitializeComponent();
        }
    }
}
