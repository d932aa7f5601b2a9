/*
 * Code-behind for a StackLayout whose children are declared in XAML, compiled when the app is
 * built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectDebitDescription : StackLayout
    {
        public DirectDebitDescription()
        {
            // Creates the XAML-declared child views; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
