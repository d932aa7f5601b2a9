/*
 * Shows a popup page built from its XAML, with bindings resolved against a view model taken from
 * the global service locator.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using RenraZo.Mobile.TalveTro.Controls;
using RenraZo.Mobile.TalveTro.Styles;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RateTheAppNegativePopup : PopupPage
    {
        private RateTheAppNegativePopupViewModel _rateTheAppNegativePopupViewModel;

        public RateTheAppNegativePopup()
		{
			InitializeComponent();
			// Setting BindingContext after InitializeComponent lets the XAML bindings use this
			// view model, and the field keeps the same instance.
			BindingContext = _rateTheAppNegativePopupViewModel = ServiceLocator.Current.GetInstance<RateTheAppNegativePopupViewModel>();
        }
    }
}
