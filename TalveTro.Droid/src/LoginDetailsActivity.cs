using Android.App;
using RenraZo.Mobile.TalveTro.Pages.More;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    [Activity(
        Label = "LoginDetailsActivity",
        Theme = "@style/AppTheme.Standard",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoginDetailsActivity : XamarinFormsActivity<LoginDetailsPage, LoginDetailsPageModel>
    {
        protected override void OnResume()
        {
            base.OnResume();

            // Loaded on every return, so a changed email and the success message show.
            ViewModel.LoadUserDetails();
        }
    }
}
