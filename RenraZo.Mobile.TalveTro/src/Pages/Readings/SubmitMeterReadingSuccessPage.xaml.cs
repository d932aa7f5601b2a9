using System.Reactive.Linq;
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    /// <summary>
    /// The popup shown once a meter reading has gone through (key SubmitMeterReadingSuccessPage).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitMeterReadingSuccessPage : PopupPage
    {
        private readonly SubmitSuccessViewModel _submitSuccessViewModel;

        public SubmitMeterReadingSuccessPage()
        {
            InitializeComponent();
            BindingContext = _submitSuccessViewModel = ServiceLocator.Current.GetInstance<SubmitSuccessViewModel>();
        }

        // A popup is no BaseView, so it tells its view model itself: that is how the caches learn of
        // the new reading and the dual-fuel choice is worked out.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Observable.FromAsync(_submitSuccessViewModel.OnViewAppearing).SubscribeSafeErrorReporting();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Observable.FromAsync(_submitSuccessViewModel.OnViewDisappearing).SubscribeSafeErrorReporting();
        }
    }
}
