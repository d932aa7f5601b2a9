/*
 * A popup page built from compiled XAML, whose bindings read from a view model fetched from the
 * global service locator when the page is constructed.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    using Autofac;
    using CommonServiceLocator;
    using Rg.Plugins.Popup.Pages;
    using global::Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RateTheAppPositivePopup : PopupPage
    {
        private RateTheAppPositivePopupViewModel _rateTheAppPositivePopupViewModel;

        public RateTheAppPositivePopup()
        {
            InitializeComponent();

            // Set after InitializeComponent, so the elements built from XAML inherit this view
            // model as their binding context; the field keeps the same instance.
            BindingContext =
                _rateTheAppPositivePopupViewModel = ServiceLocator.Current.GetInstance<RateTheAppPositivePopupViewModel>();
        }
    }
}
