/*
 * Code-behind for a XAML page derived from BaseView, whose constructor only loads its compiled
 * layout.
 */
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.StaticMeterRead {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaticMeterReadPage : BaseView {
        public StaticMeterReadPage() {
            // Controls named in the XAML stay null until this call returns.
            InitializeComponent();
        }
    }
}
