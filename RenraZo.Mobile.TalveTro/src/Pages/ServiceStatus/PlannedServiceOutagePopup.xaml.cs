using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.ServiceStatus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlannedServiceOutagePopup : PopupPage
    {
        public PlannedServiceOutagePopup()
        {
            InitializeComponent();
            // The texts are read as the popup is made, so each popup shows the outage announced last.
            BindingContext = ServiceLocator.Current.GetInstance<PlannedServiceOutagePopupViewModel>();
        }
    }
}
