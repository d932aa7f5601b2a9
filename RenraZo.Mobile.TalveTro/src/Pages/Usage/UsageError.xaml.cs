/*
 * A StackLayout built from compiled XAML by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UsageError : StackLayout
	{
		public UsageError()
		{
			InitializeComponent();
		}
	}
}
