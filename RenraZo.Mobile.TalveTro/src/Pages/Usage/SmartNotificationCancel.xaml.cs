/*
 * Shows a popup page built from compiled XAML, whose bindings read from a view model resolved
 * through the global service locator when the page is constructed.
 */
using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartNotificationCancel : PopupPage
    {
        SmartNotificationCancelViewModel _smartNotificationCancelViewModel;

        public SmartNotificationCancel()
        {
            InitializeComponent();

            // The chained assignment keeps the same view model instance in the field and the
            // binding context; it runs after InitializeComponent, so the XAML's bindings already
            // exist.
            BindingContext = _smartNotificationCancelViewModel = ServiceLocator.Current.GetInstance<SmartNotificationCancelViewModel>();
        }
    }
}
