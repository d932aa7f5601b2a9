/*
 * Wires a pull-to-refresh view to a view model resolved from the service locator: pulling runs its
 * Refresh command, and its IsBusy flag drives the spinner.
 */
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Statements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatementsPage : BaseView, IViewFor<StatementsPageModel>
    {
        public StatementsPage()
        {
            InitializeComponent();

            // ViewModel is already set here, because its property initializer runs before the
            // constructor body.
            BindingContext = ViewModel;

            this
                .RefreshView
                .Events()
                .Refreshing
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel.Refresh);

            this.OneWayBind(ViewModel, x => x.IsBusy, x => x.RefreshView.IsRefreshing);
        }

        public StatementsPageModel ViewModel { get; set; } = ServiceLocator.Current.GetInstance<StatementsPageModel>();

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of another type throws InvalidCastException; BindingContext is reset too so
            // XAML bindings follow the new model.
            set => BindingContext = ViewModel = (StatementsPageModel)value;
        }
    }
}
