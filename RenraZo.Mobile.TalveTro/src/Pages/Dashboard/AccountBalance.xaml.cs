/*
 * Grid control whose content is built from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class AccountBalance : Grid
    {
        public AccountBalance()
        {
            // Named XAML children are unavailable until this call creates them.
            InitializeComponent();
        }
    }
}
