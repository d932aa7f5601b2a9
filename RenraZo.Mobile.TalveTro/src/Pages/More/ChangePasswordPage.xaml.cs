/*
 * Code-behind for a XAML page derived from BaseView, whose markup is compiled at build time; it
 * adds no logic of its own.
 */
namespace RenraZo.Mobile.TalveTro.Pages.More
{
    using RenraZo.Mobile.TalveTro.Framework;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : BaseView
    {
        public ChangePasswordPage()
        {
            // Builds the controls declared in the generated XAML partial, so named elements exist
            // before any later code uses them.
            InitializeComponent();
        }
    }
}
