/*
 * A StackLayout view built at construction from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Payments
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PaymentsError : StackLayout
	{
		public PaymentsError()
		{
			// Loads the XAML-declared children; without this call the layout stays empty.
			InitializeComponent();
		}
	}
}
