namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    /// <summary>
    /// Signal with no payload: the type alone says the alerts have loaded.
    /// </summary>
    public class AlertDataAvailable
    {
    }

    /// <summary>
    /// Signal that loading the alerts failed.
    /// </summary>
    public class AlertDataError
    {
        public bool Handled { get; set; }
    }
}
