/*
 * Code-behind for a Frame-based loading view whose constructor loads its compiled XAML content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageLoading : Frame
    {
        public PageLoading()
        {
            InitializeComponent();
        }
    }
}
