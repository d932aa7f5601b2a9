using CommonServiceLocator;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ZeroGraphData : PopupPage
  {
    public ZeroGraphData()
    {
      InitializeComponent();
      // Shares the chart page model from the locator, so GoToGarrilix and CloseFindOutMore bindings
      // resolve there.
      BindingContext = ServiceLocator.Current.GetInstance<UsageChartPageModel>();
    }
  }
}
