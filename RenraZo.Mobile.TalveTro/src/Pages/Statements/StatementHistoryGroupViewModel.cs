/*
 * A reactive view model that groups statement rows under one date. Each property, including the
 * whole Statements collection, raises change notifications when it is replaced.
 */
using System;
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro.Pages.Statements
{
    public class StatementHistoryGroupViewModel : ReactiveObject
    {
        [Reactive]
        public Guid CacheKey { get; set; }

        [Reactive]
        public string StatementDate { get; set; }

        [Reactive]
        public ObservableCollection<StatementHistoryViewModel> Statements { get; set; }
    }
}
