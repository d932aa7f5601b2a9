/*
 * Maps service type, alert type and payment method values to display labels. A null value, or any
 * value without a label, gives an empty string.
 */
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Extensions
{
    public static class EnumDisplayNameExtensions
    {
        public static string GetDisplayName(this ServiceType? serviceType)
        {
            // The null-conditional call yields null for a missing value, and the ?? turns that
            // into an empty string.
            return serviceType?.GetDisplayName() ?? string.Empty;
        }

        public static string GetDisplayName(this ServiceType serviceType)
        {
            return serviceType switch
            {
                ServiceType.Gas => "Gas",
                ServiceType.Electricity => "Electricity",
                _ => string.Empty
            };
        }

        public static string GetDisplayName(this AlertType? alertType)
        {
            if (alertType == null)
                return string.Empty;

            // Only these three alert types have labels.
            return alertType.Value switch
            {
                AlertType.MeterReminder => "Meter reading",
                AlertType.Billing => "Billing",
                AlertType.Payment => "Payment",
                _ => string.Empty
            };
        }

        public static string GetDisplayName(this PaymentMethod? alertType)
        {
            if (alertType == null)
                return string.Empty;

            // Both direct debit methods share one label, and Card is shown as "Payment".
            return alertType.Value switch
            {
                PaymentMethod.DdManual => "Direct Debit",
                PaymentMethod.DdDirect => "Direct Debit",
                PaymentMethod.Card => "Payment",
                _ => string.Empty
            };
        }
    }
}
