/*
 * Builds the page from its compiled XAML, then resolves its view model from the global service
 * locator and uses that one instance as both the binding context and a stored field.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RenraZo.Mobile.TalveTro.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectDebitReviewInfo
    {
        private readonly DirectDebitReviewInfoPopupViewModel _debitReviewInfoPopupViewModel;

        public DirectDebitReviewInfo()
        {
            InitializeComponent();

            // Whether this returns a shared or a fresh view model depends on how it is registered
            // with the locator.
            BindingContext = _debitReviewInfoPopupViewModel =
                ServiceLocator.Current.GetInstance<DirectDebitReviewInfoPopupViewModel>();
        }
    }
}
