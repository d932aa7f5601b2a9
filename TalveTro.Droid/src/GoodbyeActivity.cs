using Android.App;
using RenraZo.Mobile.TalveTro.Pages.Migration;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    /// <summary>
    /// Shows the goodbye Forms page in a portrait activity on the full-screen background theme; the
    /// base class binds the page model and shows its dialogs.
    /// </summary>
    [Activity(
        Label = "GoodbyeActivity",
        Theme = "@style/AppTheme.FullScreenWithBackground",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GoodbyeActivity : XamarinFormsActivity<GoodbyePage, GoodbyePageModel>
    {
    }
}
