using Autofac;
using CommonServiceLocator;
using ReactiveUI;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    /// <summary>
    /// A popup page shown when app notifications are turned off on the phone.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartNotificationDenied : Rg.Plugins.Popup.Pages.PopupPage
    {
        private SmartNotificationDeniedViewModel _smartNotificationDeniedViewModel;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SmartNotificationDenied()
        {
            // InitializeComponent must run first so the XAML bindings exist before the view model
            // is set as their source.
            this.InitializeComponent();

            // The view model supplies the GoToSettings and Close commands the two buttons bind to.
            this.BindingContext = _smartNotificationDeniedViewModel = ServiceLocator.Current.GetInstance<SmartNotificationDeniedViewModel>();
        }
    }
}
