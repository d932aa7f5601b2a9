using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountActionSelector : PopupPage
    {
    }
}
