using System;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public interface IApiErrorHandler
    {
        /// <summary>
        /// True when the exception is one the app answers itself (sign in again, upgrade); the
        /// answer runs later on the main thread.
        /// </summary>
        bool HandleException(Exception exception);
    }
}
