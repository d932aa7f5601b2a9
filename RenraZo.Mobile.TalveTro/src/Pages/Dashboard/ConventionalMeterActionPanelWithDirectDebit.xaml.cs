/*
 * A Xamarin.Forms content view whose layout is defined entirely by its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class ConventionalMeterActionPanelWithDirectDebit : ContentView
    {
        public ConventionalMeterActionPanelWithDirectDebit()
        {
            // Builds the XAML-declared children; without this call the view renders empty.
            this.InitializeComponent();
        }
    }
}
