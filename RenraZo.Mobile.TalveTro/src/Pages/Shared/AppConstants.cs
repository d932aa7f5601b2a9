/*
 * Shared page margins (top 10 for tabbed and standard pages, none for dashboard) and an Android
 * alert style id.
 */
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public static class AppConstants
    {
        public static Thickness TabbedPageMargin = new Thickness(0, 10, 0, 0);
        public static Thickness PageMargin = new Thickness(0, 10, 0, 0);
        public static Thickness DashboardPageMargin = new Thickness(0, 0, 0, 0);
        public static int AlertAndroidStyleId = 0;
    }
}
