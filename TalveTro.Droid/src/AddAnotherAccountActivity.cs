/*
 * Shows the add-another-account Forms page in a portrait activity with the standard theme; the
 * base class binds the pushed page model and shows its dialogs.
 */
using Android.App;
using RenraZo.Mobile.TalveTro.Pages.More;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    [Activity(
        Label = "AddAnotherAccountActivity",
        Theme = "@style/AppTheme.Standard",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AddAnotherAccountActivity : XamarinFormsActivity<AddAnotherAccountPage, AddAnotherAccountPageModel>
    {
    }
}
