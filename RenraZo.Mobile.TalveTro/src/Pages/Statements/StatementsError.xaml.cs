/*
 * A stack layout view whose contents are declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Statements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatementsError : StackLayout
    {
        public StatementsError()
        {
            // Builds the XAML-declared children; without it none of the markup appears.
            InitializeComponent();
        }
    }
}
