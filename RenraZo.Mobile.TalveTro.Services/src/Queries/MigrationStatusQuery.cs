/*
 * Fetches the migration state of each account from the customer info client and maps every record
 * to an AccountMigration with a typed MigrationStatus. Unlike the other queries it returns a Task
 * and caches nothing: each call creates a new HTTP client and request id, and IsBusy stays true
 * until the call ends. MigrationStatus wraps four fixed string values through StringEnum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;
using StringEnum;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    /// <summary>
    /// The names given to Create differ in case and spelling from the service's raw values; the
    /// switch in GetMigrationStatus translates between them.
    /// </summary>
    public class MigrationStatus : StringEnum<MigrationStatus>
    {
        public static readonly MigrationStatus Queued = Create("Queued");
        public static readonly MigrationStatus InProgress = Create("InProgress");
        public static readonly MigrationStatus Succeeded = Create("Succeeded");
        public static readonly MigrationStatus NoStatus = Create("NoStatus");
    } 

    public class AccountMigration
    {
        public string AccountNo { get; set; }
        public MigrationStatus Status { get; set; }
        /// <summary>
        /// Copied from a nullable flag on the service record, so false can mean either not active
        /// or not reported.
        /// </summary>
        public bool ActivationStatus { get; set; }
    }
    
    public class MigrationStatusQuery : ReactiveObject, IMigrationStatusQuery
    {
        private readonly IGarrilixHttpClientFactory _httpClientFactory;

        [Reactive] public bool IsBusy { get; set; }
        
        public MigrationStatusQuery(IGarrilixHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }
        
        public async Task<ICollection<AccountMigration>> GetMigrationStatus()
        {
            IsBusy = true;

            try
            {
                var requestId = Guid.NewGuid().ToString();
                var httpClient = _httpClientFactory.CreateClient();
                var customerInfoClient = new CustomerInfoClient(httpClient);
                var migrationStatus = await customerInfoClient.MigrationStatusAsync(requestId).ConfigureAwait(false);
                
                // The switch matches case-sensitively, so any other value falls to NoStatus,
                // including null and a different casing: "InProgress" maps to NoStatus while
                // "inProgress" maps to InProgress.
                return migrationStatus
                    .Select(status => new AccountMigration
                        {
                            AccountNo = status.AccountNo,
                            Status = status.Status switch
                            {
                                "queued" => MigrationStatus.Queued,
                                "inProgress" => MigrationStatus.InProgress,
                                "succeeded" => MigrationStatus.Succeeded,
                                "no-status" => MigrationStatus.NoStatus,
                                _ => MigrationStatus.NoStatus
                            },
                            ActivationStatus = status.ActivationStatus.GetValueOrDefault()
                        })
                        .ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
