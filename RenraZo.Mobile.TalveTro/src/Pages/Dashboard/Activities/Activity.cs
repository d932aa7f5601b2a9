/*
 * Holds one activity entry: title, description, time, amount, type and a last-item flag, all
 * settable only within this assembly; ActivityLoggedIn adds no members of its own.
 */
using System;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard.Activities
{
    public class Activity
    {
        public string ActivityTitle { get; internal set; }
        public string ActivityDescription { get; internal set; }
        public DateTime ActivityTime { get; internal set; }
        public double Amount { get; internal set; }
        public ActivityType ActivityType { get; internal set; }
        public bool IsLast { get; internal set; }
    }

    public class ActivityLoggedIn : Activity { }
}
