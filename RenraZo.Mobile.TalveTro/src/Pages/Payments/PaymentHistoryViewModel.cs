/*
 * Reactive model of one payment entry: setting the amount or method also refreshes its formatted
 * string, while Title and the spoken summary are built on read.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;

namespace RenraZo.Mobile.TalveTro.Pages.Payments
{
    public class PaymentHistoryViewModel : ReactiveUI.ReactiveObject
    {
        private double? _paymentAmount;

        public double? PaymentAmount
        {
            get => _paymentAmount;
            set
            {
                this.RaiseAndSetIfChanged(ref _paymentAmount, value);
                // Casting to object lets a null amount reach Convert.ToDecimal, which returns 0
                // for null, so a missing amount is formatted as zero instead of throwing.
                FormattedPaymentAmount = Convert.ToDecimal((object)_paymentAmount).ToFormattedCurrencyString();
            }
        }

        [Reactive]
        public string FormattedPaymentAmount { get; set; }

        [Reactive]
        public string PaymentDate { get; set; }

        [Reactive]
        public string AccountNo { get; set; }

        [Reactive]
        public ServiceType? ServiceType { get; set; }

        /// <summary>
        /// Rebuilt on every read from the current method and service type display names.
        /// </summary>
        public string Title => PaymentMethod.GetDisplayName() + " (" + ServiceType.GetDisplayName() + ")";

        private PaymentMethod? _paymentMethod;

        public PaymentMethod? PaymentMethod
        {
            get => _paymentMethod;
            set
            {
                this.RaiseAndSetIfChanged(ref _paymentMethod, value);
                // Runs after the raise on each set, so FormattedPaymentMethod follows the stored
                // value.
                FormattedPaymentMethod = _paymentMethod.GetDisplayName();
            }
        }

        [Reactive]
        public string FormattedPaymentMethod { get; set; }

        [Reactive]
        public string PaymentMedium { get; set; }

        public string PaymentHistoryVoiceOverText => Title + ", " + PaymentDate + ", " + FormattedPaymentAmount;

    }
}
