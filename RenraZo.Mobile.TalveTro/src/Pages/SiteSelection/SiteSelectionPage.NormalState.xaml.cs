/*
 * Builds the site selection page and starts it in the normal view state.
 */
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Services.Interactors.AccountSwitching;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using static RenraZo.Mobile.TalveTro.Analytics.AnalyticsHelper;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    using Xamarin.Forms;
    using Services.UserInterface.Dialogs;
    using InteractionRequests;
    using Services.Analytics;
    using Services.Analytics.Events;
    using Framework;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {
        public SiteSelectionPage()
        {
            // Creates the controls declared in the page's XAML, which the XamlCompilation
            // attribute compiles ahead of time.
            InitializeComponent();
            // Runs only after the XAML controls have been created.
            ViewStateEnum = ViewState.Normal;
        }
    }
}
