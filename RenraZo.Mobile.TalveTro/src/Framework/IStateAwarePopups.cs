using System;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Framework
{
    /// <summary>
    /// Shows the popup page configured under a ViewModelLocator key; popups stack, the last shown
    /// is the first popped.
    /// </summary>
    public interface IStateAwarePopups
    {
        Task PushAsync(string pageKey, bool animate = true);

        Task PopAsync();

        bool IsPopupShown(string pageKey);

        void ConfigurePopups(string key, Type popupPage, bool keepOpen = false);
    }
}
