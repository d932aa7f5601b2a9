/*
 * Holds one alert's state for binding; ReactiveUI.Fody weaves change notification into each
 * [Reactive] auto-property, so bound views update when a value is reassigned.
 */
using System;

using System.Collections.Generic;

using ReactiveUI;

using ReactiveUI.Fody.Helpers;

using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class AlertViewModel : ReactiveObject
    {
        [Reactive]
        public Guid CacheKey { get; set; }

        [Reactive]
        public string Message { get; set; }

        [Reactive]
        public bool? CallToActionEnabled { get; set; }

        [Reactive]
        public AlertType? AlertType { get; set; }

        /// <summary>
        /// Only assigning a new sequence raises a notification; changes made inside the same
        /// collection do not.
        /// </summary>
        [Reactive]
        public IEnumerable<string> Accounts { get; set; }

        [Reactive]
        public AlertIcon? AlertIcon { get; set; }
    }
}
