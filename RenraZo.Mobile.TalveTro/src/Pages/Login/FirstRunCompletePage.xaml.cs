/*
 * Code-behind for a XAML-compiled page derived from BaseView; construction only loads its markup.
 */
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstRunCompletePage : BaseView
    {
        public FirstRunCompletePage()
        {
            // Builds the controls declared in the paired XAML; without this call the page renders
            // empty.
            InitializeComponent();
        }
    }
}
