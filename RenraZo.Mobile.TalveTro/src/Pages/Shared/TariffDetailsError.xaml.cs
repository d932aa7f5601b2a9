/*
 * Code-behind for a StackLayout whose contents are declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TariffDetailsError : StackLayout
    {
        public TariffDetailsError()
        {
            // Without this call, the XAML-declared children are never created.
            InitializeComponent();
        }
    }
}
