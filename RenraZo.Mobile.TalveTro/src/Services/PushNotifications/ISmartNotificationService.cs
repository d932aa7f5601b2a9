using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.PushNotifications
{
    public interface ISmartNotificationService
    {
        Task StartUpSmartNotifications();
        void InitialiseSmartNotifications();
        /// <summary>
        /// Nullable and optional, so callers may pass null (or nothing) as well as true or false.
        /// </summary>
        void CancelSmartNotifications(bool? keepInitialised = null);
    }
}
