/*
 * Shows the view model's account balances in the repeater view by binding them one way to its item
 * source while the page is active.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Contracts;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        public DashboardPage()
        {
            InitializeComponent();

            // DisposeWith ends the binding when the page deactivates, and the next activation
            // creates a fresh one, so bindings don't pile up.
            this.WhenActivated(d => this.OneWayBind(ViewModel, vm => vm.AccountBalances,
                                     v => v.accountBalancesRepeaterView.ItemsSource)
                                     .DisposeWith(d));
        }
    }
}
