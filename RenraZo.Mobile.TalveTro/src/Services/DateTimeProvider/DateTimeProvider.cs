/*
 * Supplies the current local and UTC time from the system clock through IDateTimeProvider.
 */
using System;

namespace RenraZo.Mobile.TalveTro.Services.DateTimeProvider
{
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime DateTimeNow => DateTime.Now;
        public DateTime UtcDateTimeNow => DateTime.UtcNow;
    }
}
