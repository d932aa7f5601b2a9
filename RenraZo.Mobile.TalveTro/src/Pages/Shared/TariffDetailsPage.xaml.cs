/*
 * Code-behind for a page derived from BaseView whose XAML markup is compiled at build time.
 */
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TariffDetailsPage : BaseView
    {
        public TariffDetailsPage()
        {
            // Creates the controls declared in the XAML, so it must run before code touches them.
            InitializeComponent();
        }
    }
}
