using Android.Graphics;
using Android.Views;

namespace TalveTro.Droid
{
    public static class WindowLayout
    {
        /// <summary>
        /// Lays the window out behind a transparent status bar; the screens then move their top
        /// content down by the top inset themselves (MainActivity's toolbar margin).
        /// </summary>
        public static void SetWindowFlags(Window window)
        {
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutStable);
            window.SetStatusBarColor(Color.Transparent);
        }
    }
}
