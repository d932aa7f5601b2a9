/*
 * Registers the static meter reading screen as a portrait Android activity with the standard
 * theme. The activity hosts that screen's page and page model.
 */
using Android.App;
using RenraZo.Mobile.TalveTro.Pages.StaticMeterRead;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    [Activity(
        Label = "StaticMeterReadActivity",
        Theme = "@style/AppTheme.Standard",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class StaticMeterReadActivity : XamarinFormsActivity<StaticMeterReadPage, StaticMeterReadPageModel>
    {
    }
}
