/*
 * Describes one statement row. The date, account and service type raise change notifications,
 * while the title and the spoken text are rebuilt from these values on every read.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;

namespace RenraZo.Mobile.TalveTro.Pages.Statements
{
    public class StatementHistoryViewModel : ReactiveObject
    {
        [Reactive]
        public string StatementDate { get; set; }

        [Reactive]
        public string AccountNo { get; set; }

        [Reactive]
        public ServiceType? ServiceType { get; set; }

        /// <summary>
        /// This is a plain property with no Reactive attribute, so setting it raises no change
        /// notification, even though Title depends on it.
        /// </summary>
        public bool IsAnnualSummary { get; set; }

        public string DocumentId { get; set; }

        /// <summary>
        /// IsAnnualSummary picks the format. An annual summary reads "Annual Summary (name)", and
        /// any other statement reads "name Bill", where name is the service type's display name.
        /// </summary>
        public string Title
        {
            get
            {
                if (IsAnnualSummary)
                {
                    return $"Annual Summary ({ServiceType.GetDisplayName()})";
                }

                return $"{ServiceType.GetDisplayName()} Bill";
            }
        }

        public string StatementVoiceOverText => $"{Title}, {StatementDate}";
    }
}
