/*
 * Code-behind for a XAML page compiled at build time, adding nothing beyond its markup.
 */
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InProgressPageOne
    {
        public InProgressPageOne()
        {
            // Builds the page from its markup; named elements are unset before this call.
            InitializeComponent();
        }
    }
}
