/*
 * Shows the terms and conditions page: outside design mode the constructor resolves its view model
 * from the service locator and makes it the binding context, and each time the page appears the
 * root layout's top margin is set for the current platform.
 */
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPage : BaseView
    {
        private readonly TermsAndConditionsPageModel _termsAndConditionsPageModel;

        public TermsAndConditionsPage()
        {
            InitializeComponent();

            // Skipped in design mode, where the field and binding context stay unset.
            if (!DesignMode.IsDesignModeEnabled)
            {
                BindingContext = _termsAndConditionsPageModel = ServiceLocator.Current.GetInstance<TermsAndConditionsPageModel>();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on each appearance, so the iOS margin uses the safe area insets current at that
            // point.
            rootLayout.Margin = GetMargin();
        }

        private Thickness GetMargin()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // Only the top inset is kept; a top inset of 44 gives a top margin of 53.
                    var (_, top, _, _) = On<iOS>().SafeAreaInsets();
                    return new Thickness(0, top + 9, 0, 0);
                case Device.Android:
                    return new Thickness(0, 10, 0, 0);
                default:
                    // Other platforms throw here, so OnAppearing fails on them.
                    throw new PlatformNotSupportedException();
            }
        }
    }

    public class TermsAndConditionsPageModel : ReactiveViewModel, IViewModel
    {
        public string Id => "TermsAndConditionsPage";
    }
}
