/*
 * A popup page that binds its XAML to an account balance summary view model taken from the service
 * locator.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    using CommonServiceLocator;
    using Rg.Plugins.Popup.Pages;
    using global::Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMissingAccount : PopupPage
    {
        private readonly AccountBalanceSummaryViewModel _accountBalanceSummaryViewModel;

        public AddMissingAccount()
        {
            InitializeComponent();

            // The one resolved instance serves as binding context and is also kept in the field.
            BindingContext = _accountBalanceSummaryViewModel = ServiceLocator.Current.GetInstance<AccountBalanceSummaryViewModel>();
        }
    }
}
