/*
 * Resolves its view model from the service locator, binds the page to it, and turns each
 * pull-to-refresh on RefreshView into a run of the view model's Refresh command.
 */
using ReactiveUI;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingsPage : ReactiveUI.IViewFor<ReadingsPageModel>
    {
        object ReactiveUI.IViewFor.ViewModel
        {
            get => ViewModel;

            // Assigning through the interface also rebinds the page; a value of another type
            // throws InvalidCastException.
            set => BindingContext = ViewModel = (ReadingsPageModel)value;
        }

        public ReadingsPageModel ViewModel { get; set; } = CommonServiceLocator.ServiceLocator.Current.GetInstance<ReadingsPageModel>();

        public ReadingsPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;

            // Event arguments are dropped as Unit.
            RefreshView
                .Events().Refreshing.Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel.Refresh);
        }
    }
}
