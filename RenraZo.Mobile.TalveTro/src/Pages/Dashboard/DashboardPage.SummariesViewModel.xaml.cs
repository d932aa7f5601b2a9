/*
 * Shows the dashboard's summaries by binding the view model's summaries to a repeater view's items
 * each time the page activates.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        public DashboardPage() : base(nameof(DashboardPage), true)
        {
            InitializeComponent();
            // InitializeComponent must run first so the repeater exists; disposing via cleanup
            // ends the binding on deactivation.
            this.WhenActivated(cleanup =>
            {
                this.OneWayBind(this.ViewModel, vm => vm.SummariesViewModel, v => v.summariesRepeaterView.ItemsSource)
                    .DisposeWith(cleanup);
            });
        }
    }
}
