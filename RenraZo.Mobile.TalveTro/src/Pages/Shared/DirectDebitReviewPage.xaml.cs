 /*
  * Code-behind for a page whose XAML is compiled at build time; construction only loads that
  * markup.
  */
 namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    using Framework;
    using global::Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectDebitReviewPage : BaseView
    {
        public DirectDebitReviewPage()
        {
            // Builds the controls declared in the paired XAML, so named elements exist only after
            // this call.
            InitializeComponent();
        }

    }
}
