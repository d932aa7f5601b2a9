/*
 * A Grid view whose contents are defined in compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InProgressPageThree : global::Xamarin.Forms.Grid
	{
		/// <summary>
		/// InitializeComponent builds the children declared in the markup.
		/// </summary>
		public InProgressPageThree() => InitializeComponent();
	}
}
