/*
 * Declares the current local and UTC time as an injectable interface.
 */
using System;

namespace RenraZo.Mobile.TalveTro.Services.DateTimeProvider
{
    public interface IDateTimeProvider
    {
        DateTime DateTimeNow { get; }

        DateTime UtcDateTimeNow { get; }
    }
}
