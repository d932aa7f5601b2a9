using System;
using System.Collections.Generic;
using System.Reactive;
using DynamicData;
using ReactiveUI;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;

namespace RenraZo.Mobile.TalveTro.Services.CustomerAccounts
{
    public interface IAccountsService
    {
        /// <summary>
        /// The account numbers of the selected site; empty while no site is selected.
        /// </summary>
        string[] Accounts { get; }

        SiteViewModel SelectedSite { get; }

        IEnumerable<SiteViewModel> AllActiveSites { get; }

        SourceCache<SiteViewModel, string> CustomerActiveSitesCache { get; }

        SourceCache<SiteViewModel, string> CustomerMigrationInProgressSitesCache { get; }

        SourceCache<SiteViewModel, string> CustomerMigratedSitesCache { get; }

        SourceCache<SiteViewModel, string> CustomerInactiveSitesCache { get; }

        /// <summary>
        /// The selected site's active accounts that have no smart meter.
        /// </summary>
        AccountViewModel[] ActiveLegacyAccounts { get; }

        /// <summary>
        /// The account numbers of the selected site's active smart accounts.
        /// </summary>
        string[] SmartAccounts { get; }

        EnergyUsageTypes EnergyUsage { get; }

        bool IsBusy { get; }

        ReactiveCommand<Unit, ICollection<Site>> Load { get; }

        ReactiveCommand<Unit, ICollection<Site>> Refresh { get; }

        IObservable<SitesLoaded> LoadingNotifications { get; }

        IObservable<SitesDataError> SitesErrorNotifications { get; }

        void SiteSelected(string siteId);

        void ClearSelectedSite();

        ServiceType GetServiceType(string accountNo);

        SitesStatus CategorizeSiteStatus();
    }

    /// <summary>
    /// Sent after every load or refresh of the sites, failed or not.
    /// </summary>
    public class SitesLoaded
    {
        public bool IsErrored { get; set; }
    }

    public class SitesDataError
    {
        public bool Handled { get; set; }
    }

    public enum SitesStatus
    {
        NoSites,
        SingleSite,
        MultipleSites
    }

    /// <summary>
    /// Which readings the selected site offers: smart usage, meter readings or both.
    /// </summary>
    public enum EnergyUsageTypes
    {
        SmartOnly,
        LegacyOnly,
        Both
    }
}
