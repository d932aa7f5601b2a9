/*
 * Holds a set of balances alongside the payment-method account setups as two settable collections,
 * both null until assigned.
 */
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public class AccountBalanceDirectDebit
    {
        public AccountBalanceDirectDebit()
        {
        }

        public ICollection<Balance> Balances { get; set; }
        public ICollection<PaymentMethodAccountSetup> PaymentMethodAccountSetups { get; set; }
    }
}
