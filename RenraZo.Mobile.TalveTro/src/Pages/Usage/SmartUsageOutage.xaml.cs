/*
 * A Xamarin.Forms Grid whose layout comes from its XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartUsageOutage : Grid
    {
        public SmartUsageOutage()
        {
            // Builds the Grid's child views from that markup; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
