using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.XamForms;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.UsageReadings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsageReadingsPage : BaseView, IViewFor<UsageReadingsPageModel>
    {
        /// <summary>
        /// Setting the view model through IViewFor also rebinds the page, keeping XAML bindings on
        /// the same instance.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => BindingContext = ViewModel = (UsageReadingsPageModel)value; }
        public UsageReadingsPageModel ViewModel { get;  set; } = ServiceLocator.Current.GetInstance<UsageReadingsPageModel>();

        public UsageReadingsPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        protected override void OnAppearing ()
        {
            // The segments and title follow the selected site, which may have changed since the
            // tab was last shown; the page model's appearing then picks the segment.
            (BindingContext as IUsageReadingsPageLoader)?.SetupPage();
            base.OnAppearing ();

            if (BindingContext is UsageReadingsPageModel model)
            {
                // The selector itself stays IsVisible=true; when no choice is offered it is hidden
                // by making its fill and border transparent, while the bound converter collapses
                // its grid row.
                SegmentedControl.Color = model.ShowPageChoice ? Color.FromHex ("#2875b2") : Color.Transparent;
                SegmentedControl.BorderColor = model.ShowPageChoice ? Color.FromHex ("#2875b2") : Color.Transparent;
            }
        }
    }
}
