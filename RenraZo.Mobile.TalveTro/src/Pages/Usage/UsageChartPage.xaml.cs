/*
 * Shows a Xamarin.Forms page bound to a UsageChartPageModel taken from the service locator, and
 * clears that model's landscape flag when the page disappears.
 */
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsageChartPage : BaseView
    {
        readonly UsageChartPageModel _usageChartPageModel;

        public UsageChartPage()
        {
            InitializeComponent();

            // The container decides whether this instance is shared.
            _usageChartPageModel = ServiceLocator.Current.GetInstance<UsageChartPageModel>();
            BindingContext = _usageChartPageModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Cleared on leaving, so a reused model does not start in landscape.
            _usageChartPageModel.IsLandscape = false;
        }
    }
}
