namespace RenraZo.Mobile.TalveTro.Pages.UsageReadings
{
    /// <summary>
    /// Which half of the usage tab is on screen.
    /// </summary>
    public enum UsageOrReadings
    {
        EnergyUsage,
        MeterReadings
    }

    /// <summary>
    /// Sets the usage tab up for the selected site's mix of smart and other meters.
    /// </summary>
    public interface IUsageReadingsPageLoader
    {
        void SetupPage();
    }
}
