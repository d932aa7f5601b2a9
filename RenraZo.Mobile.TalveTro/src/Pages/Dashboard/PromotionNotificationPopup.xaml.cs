/*
 * A popup page that loads its compiled XAML and then takes its binding context from the service
 * locator's PromotionNotificationViewModel instance.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromotionNotificationPopup : PopupPage
    {
        public PromotionNotificationPopup()
        {
            InitializeComponent();
            BindingContext = ServiceLocator.Current.GetInstance<PromotionNotificationViewModel>();
        }
    }
}
