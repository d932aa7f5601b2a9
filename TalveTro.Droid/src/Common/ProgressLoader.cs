using Android.App;
using Android.Views;
using Android.Widget;

namespace TalveTro.Droid.Common
{
    /// <summary>
    /// The alerts and the loading dialog of an activity's IDialogPresenter; any thread may call,
    /// the dialogs are shown on the activity's UI thread.
    /// </summary>
    public class ProgressLoader
    {
        private Dialog _loadingDialog;

        public void ShowAlert(Activity activity, string message, string title)
        {
            activity.RunOnUiThread(() => new AlertDialog.Builder(activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton("OK", null)
                .Show());
        }

        public void ShowLoadingDialog(Activity activity, LayoutInflater layoutInflater, string message)
        {
            activity.RunOnUiThread(() =>
            {
                // One loading dialog at a time: a new message replaces the one shown.
                _loadingDialog?.Dismiss();
                var view = layoutInflater.Inflate(Resource.Layout.progress_dialog, null);
                view.FindViewById<TextView>(Resource.Id.progress_message).Text = message;
                _loadingDialog = new Dialog(activity);
                _loadingDialog.SetCancelable(false);
                _loadingDialog.SetContentView(view);
                _loadingDialog.Show();
            });
        }

        public void HideLoading(Activity activity)
        {
            activity.RunOnUiThread(() =>
            {
                _loadingDialog?.Dismiss();
                _loadingDialog = null;
            });
        }
    }
}
