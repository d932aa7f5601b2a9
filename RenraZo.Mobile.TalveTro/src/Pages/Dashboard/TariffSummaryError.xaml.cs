/*
 * A StackLayout whose children come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TariffSummaryError : StackLayout {
        
        public TariffSummaryError() {
            // Without this call, the children declared in the XAML are never created.
            this.InitializeComponent();
        }
    }
}
