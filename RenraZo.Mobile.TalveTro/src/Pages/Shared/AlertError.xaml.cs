/*
 * Code-behind for a StackLayout whose XAML is compiled at build time and loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertError : StackLayout
    {
        public AlertError()
        {
            // Builds the child views declared in the paired XAML; without it the layout stays
            // empty.
            InitializeComponent();
        }        
    }
}
