/*
 * Gives the More page a MorePageModel from the service locator and exposes it to ReactiveUI
 * through IViewFor and to Xamarin.Forms bindings through BindingContext.
 */
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms.Xaml;

// ReSharper disable once CheckNamespace
namespace RenraZo.Mobile.TalveTro.Pages.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MorePage : BaseView, IViewFor<MorePageModel>
    {
        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast throws InvalidCastException for any other type, and BindingContext is
            // updated along with ViewModel.
            set => BindingContext = ViewModel = (MorePageModel)value;
        }

        public MorePageModel ViewModel { get; set; } =
            ServiceLocator.Current.GetInstance<MorePageModel>();

        public MorePage()
        {
            // This is set before InitializeComponent, so the XAML bindings resolve against the
            // view model as the page is built.
            BindingContext = ViewModel;

            InitializeComponent();
        }
    }
}
