/*
 * A Grid-based view whose layout comes from its XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RateTheApp : Grid
	{
		public RateTheApp ()
		{
			// Builds the children declared in XAML, which don't exist before this call.
			InitializeComponent ();
		}
	}
}
