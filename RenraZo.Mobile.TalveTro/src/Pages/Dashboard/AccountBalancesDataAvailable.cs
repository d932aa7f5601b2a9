/*
 * Defines a class with no state and an empty public constructor.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public class AccountBalancesDataAvailable
    {
        public AccountBalancesDataAvailable()
        {
        }
    }
}
