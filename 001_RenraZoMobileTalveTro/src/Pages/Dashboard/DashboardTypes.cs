using RenraZo.Mobile.TalveTro.Pages.Shared;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    /// <summary>
    /// A dashboard row that carries an alert.
    /// </summary>
    public interface ISummaryTariffAction
    {
        AlertViewModel Alert { get; }
    }

    /// <summary>
    /// How a balance is shown: money owed to the customer, nothing, money owed by them, or no
    /// balance known.
    /// </summary>
    public enum BalanceSummaryDisplayType
    {
        Credit,
        Zero,
        Debit,
        None
    }
}
