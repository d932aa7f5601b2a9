/*
 * Enumerates four activity kinds under the dashboard's Activities namespace.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Dashboard.Activities
{
    public enum ActivityType
    {
        LoggedIn,
        PaymentReceived,
        ReadingRequired,
        DirectDebitPayment
    }
}
