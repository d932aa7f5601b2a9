using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {
        // This is your view's page model. When instantiated, if you are using 
        // dependency injection, then the IoC container will set whatever dependencies
        // are registered. For more information, see https://www.reactiveui.net/docs/handbook/view-models/

        [Reactive]
        public SiteSelectionPageModel ViewModel { get; set; } = ServiceLocator.Current.GetInstance<SiteSelectionPageModel>();

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Setting the model through IViewFor also resets BindingContext, so XAML bindings keep
            // following the current model.
            set => BindingContext = ViewModel = (SiteSelectionPageModel)value;
        }

        public SiteSelectionPage()
        {
            InitializeComponent();
            // Inactive sites are seen on the website only: their rows open it.
            BindableLayout.SetItemTemplate(inactiveSitesRepeaterView, LoadDataTemplate());

            // ViewModel is already created by its initializer when this runs; XAML bindings need
            // it as BindingContext.
            BindingContext = ViewModel;

            // Each pull-down becomes a Unit and runs Refresh through the current ViewModel's
            // command.
            RefreshView.Events().Refreshing
            .Select(_ => Unit.Default)
            .InvokeCommand(this, x => x.ViewModel.Refresh);

            // IsBusy drives the spinner, so it stops once loading ends.
            this.OneWayBind(ViewModel, x => x.IsBusy, x => x.RefreshView.IsRefreshing);
        }

        public static SiteSelectionDesignViewModel DesignViewModel => new SiteSelectionDesignViewModel();

    }
}
