/*
 * Declares the three migration states and a controller that loads account migration statuses
 * asynchronously and reports a state for a site, either from its account numbers or from its view
 * model. AccountsService files each current site under active, migrating or migrated by the state
 * IsSiteMigrated returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services.Queries;

namespace RenraZo.Mobile.TalveTro.Services.MigrationStatus
{
    /// <summary>
    /// How far a site's move to the new supplier has gone.
    /// </summary>
    public enum AppMigrationStatus
    {
        None,
        InProgress,
        Succeeded
    }

    public interface IMigrationStatusController
    {
        ICollection<AccountMigration> MigrationStatuses { get; }

        AppMigrationStatus MigrationStatus { get; }

        bool HasActivated { get; }

        Task<bool> GetMigrationStatuses();

        AppMigrationStatus IsSiteMigrated(IEnumerable<string> siteAccountNumbers);

        AppMigrationStatus IsSiteMigrated(SiteViewModel site);
    }
}
