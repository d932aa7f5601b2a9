/*
 * Popup page that loads its XAML, then gets its view model from the common service locator and
 * uses it as the binding context.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartNotificationInfo : PopupPage
    {
        private SmartNotificationInfoViewModel _smartNotificationInfoViewModel;

        public SmartNotificationInfo()
        {
            InitializeComponent();
            // The view model is assigned after InitializeComponent, so the XAML bindings resolve
            // against it; it is also kept in the field.
            BindingContext = _smartNotificationInfoViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<SmartNotificationInfoViewModel>();
        }
    }
}
