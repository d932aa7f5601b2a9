/*
 * A Xamarin.Forms content page whose layout is built from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ChooseAuthenticationPage : ContentPage
	{
		public ChooseAuthenticationPage ()
		{
			// Builds the page from its XAML; named elements stay unset until this call runs.
			InitializeComponent ();
		}
	}
}
