/*
 * Builds this popup page without arguments and loads its layout from compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using RenraZo.Mobile.TalveTro.Controls;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountActionSelector : PopupPage
    {
        public AccountActionSelector()
        {
            // Elements named in the XAML are usable only after this call.
            InitializeComponent();
        }
    }
}
