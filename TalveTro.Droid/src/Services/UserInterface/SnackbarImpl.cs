/*
 * All three public methods end in Show. Show finds the current activity and builds the snackbar on
 * that activity's UI thread. Only the success message sets a background colour.
 */
using System.Threading.Tasks;
using Android.Graphics;
using Google.Android.Material.Snackbar;
using Plugin.CurrentActivity;
using RenraZo.Mobile.TalveTro.Framework;

namespace TalveTro.Droid.Services.UserInterface
{
    /// <summary>
    /// Shows a message in a snackbar at the foot of the current screen.
    /// </summary>
    public class SnackbarImpl : ISnackbar
    {
        private static readonly Color SuccessColour = Color.ParseColor("#2E7D32");

        public void ShowMessage(string message, int seconds)
        {
            // Seconds become milliseconds, so 3 gives 3000, which Snackbar takes as a custom
            // duration.
            Show(message, seconds * 1000, null);
        }

        public Task ShowMessageAsync(string message, int seconds)
        {
            ShowMessage(message, seconds);
            return Task.CompletedTask;
        }

        public void ShowMessageSuccess(string message)
        {
            Show(message, Snackbar.LengthLong, SuccessColour);
        }

        private static void Show(string message, int duration, Color? background)
        {
            var activity = CrossCurrentActivity.Current.Activity;
            // With no current activity, nothing is shown and no error is raised.
            activity?.RunOnUiThread(() =>
            {
                // The snackbar is anchored to the activity's content view, so it appears at the
                // foot of the screen.
                var snackbar = Snackbar.Make(activity.FindViewById(Android.Resource.Id.Content), message, duration);
                if (background.HasValue)
                {
                    snackbar.View.SetBackgroundColor(background.Value);
                }

                snackbar.Show();
            });
        }
    }
}
