using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public class ReauthenticatePageModel : ReactiveViewModel, IViewModel
    {
        public string Id => "ReauthenticatePage";
        /// <summary>
        /// Static, so the value is shared by every instance and lasts for the process lifetime.
        /// </summary>
        public static bool ShouldResetPin { get; set; }
    }
}
