using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    /// <summary>
    /// Dashboard Page
    /// </summary>
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        /// <summary>
        /// The view model bindable property.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
            nameof(ViewModel),
            typeof(DashboardPageModel),
            typeof(DashboardPage));

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        public DashboardPageModel ViewModel
        {
            // A bindable property raises PropertyChanged, so WhenAnyValue chains on it follow a
            // new model.
            get => (DashboardPageModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // ReactiveUI sets the view model through this untyped member; a value of any other
            // type throws InvalidCastException.
            set => ViewModel = (DashboardPageModel)value;
        }
    }
}
