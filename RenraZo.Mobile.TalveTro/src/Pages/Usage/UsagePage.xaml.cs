/*
 * A view whose XAML bindings resolve against a UsagePageModel taken from the global service
 * locator when it is built.
 */
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsagePage : ContentView
    {
        private readonly UsagePageModel _usagePageModel;

        public UsagePage()
        {
            InitializeComponent();
            // One resolved instance is both kept in the field and set as the binding context.
            BindingContext = _usagePageModel = ServiceLocator.Current.GetInstance<UsagePageModel>();
        }
    }
}
