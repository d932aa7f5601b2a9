/*
 * Code-behind for a XAML-compiled page derived from BaseView; its constructor only builds the
 * markup-defined layout.
 */
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.ServiceStatus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceOutagePage : BaseView
    {
        public ServiceOutagePage()
        {
            // Creates the controls declared in the companion XAML; without it the page has no
            // content.
            InitializeComponent();
        }
    }
}
