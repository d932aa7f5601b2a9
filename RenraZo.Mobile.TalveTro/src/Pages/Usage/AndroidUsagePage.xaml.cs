/*
 * Android usage screen: takes its UsagePageModel from the service locator and makes it the binding
 * context, turns each pull-to-refresh gesture into a call of the model's Refresh command, and
 * keeps the refresh spinner in step with the model's IsBusy flag.
 */
using CommonServiceLocator;
using ReactiveUI;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AndroidUsagePage : ContentView, IViewFor<UsagePageModel>
    {
        public UsagePageModel ViewModel { get; set; } = ServiceLocator.Current.GetInstance<UsagePageModel>();

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Setting the model through the interface also resets BindingContext, so XAML bindings
            // follow the new model.
            set => BindingContext = ViewModel = (UsagePageModel)value;
        }

        public AndroidUsagePage()
        {
            InitializeComponent();

            BindingContext = ViewModel;

            // The event arguments are dropped and Unit is what reaches the command.
            RefreshView.Events()
                        .Refreshing
                        .Select(_ => System.Reactive.Unit.Default)
                        .InvokeCommand(this, x => x.ViewModel.Refresh);

            // IsRefreshing follows IsBusy, so the spinner stops when the model clears it.
            this.OneWayBind(ViewModel, x => x.IsBusy, x => x.RefreshView.IsRefreshing);
        }
    }
}
