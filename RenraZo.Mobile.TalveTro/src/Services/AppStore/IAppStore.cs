using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.AppStore
{
    public interface IAppStore
    {
        /// <summary>
        /// Opens the new supplier's app in the phone's app store.
        /// </summary>
        Task GoToOvoAppStore();
    }
}
