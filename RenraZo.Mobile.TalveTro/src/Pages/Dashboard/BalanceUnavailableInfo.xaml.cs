/*
 * Popup page bound to an account balance summary view model fetched from the service locator on
 * construction.
 */
using CommonServiceLocator;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BalanceUnavailableInfo : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly AccountBalanceSummaryViewModel _accountBalanceSummaryViewModel;

        public BalanceUnavailableInfo()
        {
            InitializeComponent();

            // Set after InitializeComponent, so the loaded XAML elements bind to this object.
            BindingContext = _accountBalanceSummaryViewModel = ServiceLocator.Current.GetInstance<AccountBalanceSummaryViewModel>();
        }
    }
}
