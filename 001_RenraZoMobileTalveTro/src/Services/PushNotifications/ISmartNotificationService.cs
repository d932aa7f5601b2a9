using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.PushNotifications
{
    public interface ISmartNotificationService
    {
        Task StartUpSmartNotifications();
        void InitialiseSmartNotifications();
        /// <summary>
        /// Nullable, so callers may pass null as well as true or false.
        /// </summary>
        void CancelSmartNotifications(bool? keepInitialised);
    }
}
