/*
 * Interface for brief on-screen messages shown for a number of seconds, in plain and awaitable
 * forms, plus a success message.
 */
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public interface ISnackbar
    {
        void ShowMessage(string message, int seconds);

        Task ShowMessageAsync(string message, int seconds);

        void ShowMessageSuccess(string message);
    }
}
