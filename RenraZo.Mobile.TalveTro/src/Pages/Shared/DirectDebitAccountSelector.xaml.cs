/*
 * Shows a popup page whose bindings come from a view model resolved through the global service
 * locator when the page is built.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectDebitAccountSelector : PopupPage
    {
        private DirectDebitAccountSelectorViewModel _directDebitAccountSelectorViewModel;
        public DirectDebitAccountSelector()
        {
            InitializeComponent();
            // The field and BindingContext share one resolved instance, set after
            // InitializeComponent so the bindings declared in the XAML pick it up.
            BindingContext = _directDebitAccountSelectorViewModel = ServiceLocator.Current.GetInstance<DirectDebitAccountSelectorViewModel>();
        }
    }
}
