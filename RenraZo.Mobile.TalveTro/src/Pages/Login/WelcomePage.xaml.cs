/*
 * Code-behind for a compiled XAML page; the constructor only loads the markup.
 */
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : BaseView
    {
        public WelcomePage()
        {
            InitializeComponent();
        }
    }
}
