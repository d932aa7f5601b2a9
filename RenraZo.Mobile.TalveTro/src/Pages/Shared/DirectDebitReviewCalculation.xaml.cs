/*
 * Shows a popup page whose XAML bindings read from a view model that the global service locator
 * supplies when the page is constructed.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectDebitReviewCalculation : PopupPage
    {
        private readonly DirectDebitReviewCalculationPopupViewModel _debitReviewCalculationPopupViewModel;

        public DirectDebitReviewCalculation()
        {
            InitializeComponent();
            // The view model goes both into the field and into BindingContext, so code and
            // bindings share one instance.
            BindingContext =
                _debitReviewCalculationPopupViewModel = ServiceLocator.Current.GetInstance<DirectDebitReviewCalculationPopupViewModel>();
        }
    }
}
