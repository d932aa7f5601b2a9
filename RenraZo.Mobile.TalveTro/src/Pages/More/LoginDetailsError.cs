/*
 * Grid whose child layout is built from its partial class's XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public partial class LoginDetailsError : Grid
    {
        public LoginDetailsError()
        {
            // Builds the XAML-declared children; without it the grid stays empty.
            InitializeComponent();
        }
    }
}
