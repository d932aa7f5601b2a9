/*
 * Contract that returns the accounts' AccountMigration entries as a task, taking no arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IMigrationStatusQuery
    {
        bool IsBusy { get; }
        Task<ICollection<AccountMigration>> GetMigrationStatus();
    }
}
