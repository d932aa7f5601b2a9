using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeEmailPage : BaseView
    {
        public ChangeEmailPage()
        {
            // The host sets the ChangeEmailPageModel it pushed as the binding context.
            InitializeComponent();
        }
    }
}
