using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using System.Reactive.Disposables;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {

    }
}
