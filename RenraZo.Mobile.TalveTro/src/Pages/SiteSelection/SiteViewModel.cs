/*
 * Holds one site's address text, postcode, identifier, migration status and account list as
 * properties that raise change notifications when set.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Services;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using Splat;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public class SiteViewModel : ReactiveObject
    {
        [Reactive]
        public string FullAddress { get; set; }

        [Reactive]
        public string DisplayAddress { get; set; }

        [Reactive]
        public string DisplayPostcode { get; set; }

        [Reactive]
        public string SiteId { get; set; }

        [Reactive]
        public AppMigrationStatus MigrationStatus { get; set; }

        /// <summary>
        /// Assigning a new collection raises a property notification, while adding or removing
        /// accounts is reported by the collection itself.
        /// </summary>
        [Reactive]
        public ObservableCollection<AccountViewModel> Accounts { get; set; }
    }
}
