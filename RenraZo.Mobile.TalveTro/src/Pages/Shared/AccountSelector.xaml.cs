/*
 * A popup that binds to an account-selector view model from the service locator and starts that
 * model's appearing step each time it shows, without waiting for it to finish.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSelector : PopupPage
    {
        private readonly AccountSelectorViewModel _accountSelectorViewModel;

        public AccountSelector()
        {
            InitializeComponent();
            BindingContext = _accountSelectorViewModel = ServiceLocator.Current.GetInstance<AccountSelectorViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Lists the accounts of the site selected now.
            _ = _accountSelectorViewModel.OnViewAppearing();
        }
    }
}
