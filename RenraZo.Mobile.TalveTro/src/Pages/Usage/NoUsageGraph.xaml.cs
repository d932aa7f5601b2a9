/*
 * A card view whose content comes from its build-time compiled XAML, loaded by the constructor.
 */
using RenraZo.Mobile.TalveTro.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoUsageGraph : CardView
    {
        public NoUsageGraph()
        {
            // Builds the XAML-declared children; without this call the card shows nothing.
            InitializeComponent();
        }
    }
}
