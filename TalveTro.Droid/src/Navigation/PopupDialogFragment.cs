using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Platform.Android;

namespace TalveTro.Droid.Navigation
{
    /// <summary>
    /// Shows a Forms popup page in a dialog; AndroidStateAwarePopups makes one per push, tagged with
    /// the popup's key.
    /// </summary>
    public class PopupDialogFragment<T> : DialogFragment
        where T : PopupPage, new()
    {
        public T Page { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Page = new T();
            return Platform.CreateRendererWithContext(Page, Context).View;
        }
    }
}
