/*
 * Formats dates for display and converts between UTC and London time. ToDaysAgoFormat takes the
 * gap from now to the date and returns the first band it falls under: "just now", whole minutes,
 * hours or days up to 14 days, then a month-day pattern for the current year or month-day-year for
 * older dates. The London helpers look up the zone on each call and return the input unchanged if
 * anything throws.
 */
using static RenraZo.Mobile.TalveTro.Framework.Culture;
using System;
namespace RenraZo.Mobile.TalveTro.Extensions
{
    /// <summary>
    /// Date time text format extensions
    /// </summary>
    public static class DateTimeExtensions
    {
        const string OtherFormat = "MMM d, yyyy";

        // Today
        const string JustNow = "just now";
        const string MinutesAgo = "{0} minutes ago";
        const string OneHourAgo = "1 hour ago";
        const string HoursAgo = "{0} hours ago";

        // Yesterday
        const string OneDayAgo = "1 day ago";
        const string DaysAgo = "{0} days ago";

        const string ThisYearFormat = "MMM d";

        public static string ToDaysAgoFormat(this DateTime? date)
        {
            // A null date returns null, not an empty string.
            return null != date ? date.Value.ToDaysAgoFormat() : null;
        }

        public static string ToDaysAgoFormat(this DateTime date)
        {
            var utcNow = DateTimeOffset.Now;
            // The DateTime is converted to a DateTimeOffset for the subtraction. A Utc value is
            // taken at offset zero, and a Local or Unspecified value at the local offset.
            var relative = utcNow.Subtract(date);

            // A negative gap means the date is later than now, so it is shown in full with the
            // current culture.
            if (relative < TimeSpan.Zero)
            {
                // Future date
                return date.ToString(OtherFormat);
            }

            // Bands are checked smallest first and counts are truncated. For example, 5 min 40 s
            // gives "5 minutes ago", 3 h 59 min gives "3 hours ago" and 36 h gives "1 day ago".
            if (relative < 2.Minutes())
            {
                return JustNow;
            }

            if (relative < 60.Minutes())
            {
                return string.Format(MinutesAgo, (int)relative.TotalMinutes);
            }

            if (relative < 2.Hours())
            {
                return OneHourAgo;
            }

            if (relative < 24.Hours())
            {
                return string.Format(HoursAgo, (int)relative.TotalHours);
            }

            if (relative < 2.Days())
            {
                return OneDayAgo;
            }

            if (relative < 14.Days())
            {
                return string.Format(DaysAgo, (int)relative.TotalDays);
            }

            // Past 14 days the year test uses local time. ToLocalTime treats an Unspecified date
            // as UTC.
            if (date.ToLocalTime().Year == DateTime.Now.Year)
            {
                // This year is a special case
                return date.ToString(ThisYearFormat);
            }
            return date.ToString(OtherFormat);
        }

        public static string GetDateAndTimeString(this DateTime input, bool excludeMinutesIfZero = true)
        {
            // "h" has no leading zero and the AM/PM designator comes from GarrilixCulture. Minutes
            // are dropped only when exactly zero and excludeMinutesIfZero is set.
            var time = input.Minute == 0 && excludeMinutesIfZero
                ? input.ToString("htt dd MMMM yyyy", GarrilixCulture.DateTimeFormat)
                : input.ToString("h:mmtt dd MMMM yyyy", GarrilixCulture.DateTimeFormat);

            return time;
        }

        public static DateTime GetLondonTimeFromUtc(this DateTime input)
        {
            try
            {
                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
                // The catch takes any exception, whether from the zone lookup or from an input
                // whose Kind is Local, and returns the input unconverted.
                return TimeZoneInfo.ConvertTimeFromUtc(input, timeZoneInfo);
            }
            catch
            {
                // Timezone info not found, fail gracefully
                return input;
            }
        }

        public static DateTime GetUtcTimeFromLondon(this DateTime input)
        {
            try
            {
                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
                // Conversion errors here, such as a Kind that doesn't match the source zone, are
                // caught as well and give back the unconverted input.
                return TimeZoneInfo.ConvertTimeToUtc(input, timeZoneInfo);
            }
            catch
            {
                // Timezone info not found, fail gracefully
                return input;
            }
        }
    }

    /// <summary>
    /// Turns integers into TimeSpans so the thresholds above read as 2.Minutes() or 14.Days().
    /// </summary>
    static class TimeSpanExtensions
    {
        internal static TimeSpan Minutes(this int value) => TimeSpan.FromMinutes(value);

        internal static TimeSpan Hours(this int value) => TimeSpan.FromHours(value);

        internal static TimeSpan Days(this int value) => TimeSpan.FromDays(value);
    }
}
