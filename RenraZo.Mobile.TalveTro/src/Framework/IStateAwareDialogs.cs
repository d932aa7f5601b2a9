/*
 * Interface for alerts, confirmations and action sheets. Callers pass either plain strings or
 * Acr.UserDialogs config objects, and the optional titles and button texts default to null.
 * ConnectivityMonitor passes an instance to the internet-required prompt.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public interface IStateAwareDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);

        Task AlertAsync(AlertConfig config);

        Task<bool> BaseConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        Task<bool> ConfirmAsync(ConfirmConfig config);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons);
    }
}
