namespace RenraZo.Mobile.TalveTro.Services.AppSettings
{
    /// <summary>
    /// Opens the phone's settings screen for this app, where a denied permission can be granted.
    /// </summary>
    public interface IAppSettingsHelper
    {
        void OpenAppSettings();
    }
}
