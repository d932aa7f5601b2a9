/*
 * Shows a popup page with compiled XAML, bound to a view model taken from the global service
 * locator.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountActionSelector : PopupPage
    {
        private AccountActionSelectorViewModel _accountActionSelectorViewModel;

        public AccountActionSelector()
        {
            this.InitializeComponent();


            // A locator provider must be set before this page is built; the field keeps the same
            // instance that is bound.
            this.BindingContext = _accountActionSelectorViewModel = ServiceLocator.Current.GetInstance<AccountActionSelectorViewModel>();
        }
    }
}
