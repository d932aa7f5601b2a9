/*
 * A reusable content view whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
	public partial class Alerts : ContentView
	{
		public Alerts()
		{
			// Builds the XAML-declared children; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
