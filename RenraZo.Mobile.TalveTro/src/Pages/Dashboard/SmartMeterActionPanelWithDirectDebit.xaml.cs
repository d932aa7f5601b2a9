/*
 * Code-behind for a Xamarin.Forms view whose content is defined in its paired XAML.
 */
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class SmartMeterActionPanelWithDirectDebit : ContentView
    {
        public SmartMeterActionPanelWithDirectDebit()
        {
            // Builds the XAML-defined children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
