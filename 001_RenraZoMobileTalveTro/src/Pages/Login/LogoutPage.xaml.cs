using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System.Reactive;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    /// <summary>
    /// Sign-out screen model. It carries only its page Id, which is used to identify the page.
    /// </summary>
    public class LogoutPageModel : ReactiveViewModel
    {
        public string Id => "LogoutPage";
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutPage : BaseView
    {
        public LogoutPage()
        {
            InitializeComponent();
        }
    }
}
