/*
 * A Grid-based view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InProgressPageFour : Grid
    {
        public InProgressPageFour()
        {
            // Builds the XAML-declared children; they exist only after this call.
            InitializeComponent();
        }
    }
}
