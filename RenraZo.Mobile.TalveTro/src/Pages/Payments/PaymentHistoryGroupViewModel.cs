/*
 * Reactive group of payment history entries keyed by a Guid; Name returns PaymentDate so each
 * group is labelled by its date string.
 */
using System;
using System.Collections.ObjectModel;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro.Pages.Payments
{
    public class PaymentHistoryGroupViewModel : ReactiveUI.ReactiveObject
    {
        [Reactive]
        public Guid CacheKey { get; set; }

        [Reactive]
        public string PaymentDate { get; set; }

        public string Name => PaymentDate;

        [Reactive]
        public ObservableCollection<PaymentHistoryViewModel> Payments { get; set; }
    }
}
