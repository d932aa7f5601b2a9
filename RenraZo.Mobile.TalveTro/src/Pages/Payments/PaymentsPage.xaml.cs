/*
 * Resolves the page's view model from the service locator, runs its Refresh command on each
 * pull-to-refresh gesture, and mirrors its IsBusy flag onto the refresh spinner.
 */
using System.Linq;
using ReactiveUI;
using Xamarin.Forms;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using CommonServiceLocator;
using Xamarin.Forms.Xaml;
using RenraZo.Mobile.TalveTro.Controls;
using RenraZo.Mobile.TalveTro.Services;
using System.Reactive.Linq;

namespace RenraZo.Mobile.TalveTro.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentsPage: BaseView, IViewFor<PaymentsPageModel>
    {
        public PaymentsPage()
        {
            InitializeComponent();
            // The property initializer has already run at this point, so the XAML bindings get the
            // located view model.
            BindingContext = ViewModel;

            // Each Refreshing event becomes a Unit, because InvokeCommand needs a value to pass as
            // the command's parameter.
            var refreshCommand = this
               .RefreshView
               .Events()
               .Refreshing
               .Select(_ => System.Reactive.Unit.Default);

            refreshCommand.InvokeCommand(this, x => x.ViewModel.Refresh);

            this
                .OneWayBind(ViewModel, vm => vm.IsBusy, v => v.RefreshView.IsRefreshing);
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // The setter updates both fields, so the XAML bindings and the ReactiveUI bindings use
            // the same model.
            set { BindingContext = ViewModel = (PaymentsPageModel)value; }
        }

        public PaymentsPageModel ViewModel { get; set; } = ServiceLocator.Current.GetInstance<PaymentsPageModel>();
    }
}
