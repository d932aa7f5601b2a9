using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAnotherAccountPage : Framework.BaseView
    {
        public AddAnotherAccountPage()
        {
            // Builds the XAML layout; the link row binds GoToTalveTro from BindingContext.
            InitializeComponent();
        }
    }
}
