 /*
  * Code-behind for a XAML view compiled at build time.
  */
 using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Statements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeridioOutage
    {
        public MeridioOutage()
        {
            // Builds the view from its markup.
            InitializeComponent();
        }
    }
}
