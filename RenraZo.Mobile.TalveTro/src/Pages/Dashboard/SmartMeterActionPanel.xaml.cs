/*
 * Code-behind for a reusable Xamarin.Forms view whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SmartMeterActionPanel : ContentView
	{
		public SmartMeterActionPanel()
		{
			// Builds the children declared in XAML; without this call the view shows nothing.
			InitializeComponent();
		}
	}
}
