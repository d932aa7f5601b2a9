/*
 * A Xamarin.Forms Grid whose content is defined in XAML compiled at build time.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InProgressPageTwo : Grid
    {
        public InProgressPageTwo()
        {
            // Loads the XAML-declared content; without this call, none of it is created.
            InitializeComponent();
        }
    }
}
