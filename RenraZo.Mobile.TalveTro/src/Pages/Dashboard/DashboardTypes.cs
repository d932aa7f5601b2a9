using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using Xamarin.Forms;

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

    public static class AlertIconExtensions
    {
        /// <summary>
        /// The alert's image, named as the summary rows name it (warning_icon, information_icon).
        /// </summary>
        public static ImageSource GetIconSource(this AlertIcon icon) => icon.ToString().ToLowerInvariant() + "_icon";
    }
}
