/*
 * Resource dictionary whose entries come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Styles {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SummaryStyles : ResourceDictionary {
		public SummaryStyles() {
			// Fills this dictionary from the XAML; without this call it stays empty.
			InitializeComponent();
		}
	}
}
