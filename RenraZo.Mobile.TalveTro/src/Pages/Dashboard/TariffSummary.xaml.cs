/*
 * Code-behind for a Grid-based view whose layout is defined in paired XAML, compiled at build
 * time.
 */
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TariffSummary : Grid
    {
        public TariffSummary()
        {
            // Builds the XAML-declared children; they don't exist until this runs.
            InitializeComponent();
        }
    }
}
