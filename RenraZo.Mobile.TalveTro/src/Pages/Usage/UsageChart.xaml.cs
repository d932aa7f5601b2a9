/*
 * Xamarin.Forms frame that builds its compiled XAML layout, then binds it to a UsageChartPageModel
 * taken from the global service locator.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CommonServiceLocator;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsageChart : Frame
    {
        public UsageChart()
        {
            InitializeComponent();

            // The service locator's provider must be set before this control is constructed.
            BindingContext = ServiceLocator.Current.GetInstance<UsageChartPageModel>();
        }
    }
}
