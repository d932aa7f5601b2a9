using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>, IActivatableView
    {
    }
}
