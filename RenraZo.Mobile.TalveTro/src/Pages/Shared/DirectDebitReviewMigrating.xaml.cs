/*
 * A StackLayout whose content comes from XAML compiled at build time; its constructor only builds
 * that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenraZo.Mobile.TalveTro.Styles;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectDebitReviewMigrating : StackLayout
    {
        public DirectDebitReviewMigrating()
        {
            // Builds the children declared in XAML; elements named there stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
