/*
 * A XAML-compiled page derived from BaseView whose constructor just builds its markup-defined
 * layout.
 */
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Api
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnsupportedApiPage : BaseView
    {
        public UnsupportedApiPage()
        {
            // Builds the elements declared in the page's XAML; without this call the page shows
            // none of them.
            InitializeComponent();
        }
    }
}
