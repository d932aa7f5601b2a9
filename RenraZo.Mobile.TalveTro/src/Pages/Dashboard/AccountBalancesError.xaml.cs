/*
 * Backs a StackLayout whose child views come from compiled XAML and are built when the constructor
 * calls InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountBalancesError : StackLayout
    {
        public AccountBalancesError()
        {
            InitializeComponent();
        }
    }
}
