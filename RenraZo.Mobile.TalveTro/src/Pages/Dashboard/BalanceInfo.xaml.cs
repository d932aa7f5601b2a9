/*
 * Popup page that loads its XAML layout and binds it to an account balance summary view model
 * fetched from the service locator.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BalanceInfo : PopupPage
    {
        private readonly AccountBalanceSummaryViewModel _accountBalanceSummaryViewModel;

        public BalanceInfo()
        {
            InitializeComponent();
            // One assignment keeps the field and the page's binding context on the same instance.
            BindingContext = _accountBalanceSummaryViewModel = ServiceLocator.Current.GetInstance<AccountBalanceSummaryViewModel>();
        }
    }
}
