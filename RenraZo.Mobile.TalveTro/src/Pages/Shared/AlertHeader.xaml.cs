/*
 * Code-behind for a compiled XAML view; its content is defined only in markup.
 */
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertHeader
    {
        public AlertHeader()
        {
            // Builds the markup's elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
