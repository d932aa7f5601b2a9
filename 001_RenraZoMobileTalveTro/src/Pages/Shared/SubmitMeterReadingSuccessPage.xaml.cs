using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitMeterReadingSuccessPage : PopupPage
    {
        private readonly SubmitSuccessViewModel _submitSuccessViewModel;

        public SubmitMeterReadingSuccessPage()
        {
            InitializeComponent();
            // The reading page sets the message on this same instance before pushing the popup.
            BindingContext = _submitSuccessViewModel = ServiceLocator.Current.GetInstance<SubmitSuccessViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _ = _submitSuccessViewModel.OnViewAppearing();
        }
    }
}
