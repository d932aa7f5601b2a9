/*
 * Builds this page's XAML view and, each time the page appears, sets the Password element's font
 * size according to the runtime platform.
 */
namespace RenraZo.Mobile.TalveTro.Pages.More
{
    #region Using

    using System.Reactive.Linq;
    using TalveTro.Framework;
    using ReactiveUI;
    using global::Xamarin.Forms;

    #endregion Using

    public partial class LoginDetailsPage : BaseView
    {
        public LoginDetailsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Android gets 10 and every other platform gets 20.
            this.Password.FontSize = Device.RuntimePlatform == "Android" ? 10 : 20;
        }
    }
}
