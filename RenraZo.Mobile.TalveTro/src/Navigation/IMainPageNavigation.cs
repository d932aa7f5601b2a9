namespace RenraZo.Mobile.TalveTro.Navigation
{
    public enum MainPageTabs
    {
        Dashboard,
        Usage,
        Payments,
        Statements,
        More
    }

    /// <summary>
    /// Switches the main screen's bottom tab.
    /// </summary>
    public interface IMainPageNavigation
    {
        void NavigateToTab(MainPageTabs tab);
    }
}
