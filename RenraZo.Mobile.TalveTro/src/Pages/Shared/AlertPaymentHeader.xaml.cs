/*
 * Code-behind for a reusable Xamarin.Forms view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPaymentHeader : ContentView
    {
        public AlertPaymentHeader()
        {
            // Loads the XAML-declared content into this view; named elements are unset until it
            // runs.
            InitializeComponent();
        }
    }
}
