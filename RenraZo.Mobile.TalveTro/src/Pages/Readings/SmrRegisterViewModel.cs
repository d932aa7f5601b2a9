using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    /// <summary>
    /// One register of a meter on the reading screen. IsDirty is set once the user changes a
    /// reading that was sent and refused, which also clears the register's error.
    /// </summary>
    public class SmrRegisterViewModel : ReactiveObject
    {
        [Reactive] public string AccountNo { get; set; }
        [Reactive] public string MeterNumber { get; set; }
        [Reactive] public string RegisterId { get; set; }
        [Reactive] public string Description { get; set; }
        [Reactive] public string Reading { get; set; }
        [Reactive] public string PreviousReading { get; set; }
        [Reactive] public string LastReading { get; set; }
        [Reactive] public string LastReadingMessage { get; set; }
        [Reactive] public bool HasValidationError { get; set; }
        [Reactive] public string ValidationErrorMessage { get; set; } = "This reading doesn’t look right. Please check it and try again.";
        [Reactive] public bool IsLoading { get; set; }

        [ObservableAsProperty] public bool IsDirty { get; }
        [ObservableAsProperty] public bool IsReadingEmpty { get; }

        /// <summary>
        /// Set by the register's view; lets the page close the keyboard when the register leaves
        /// the screen.
        /// </summary>
        public Action OnDisappearing { get; set; }

        public SmrRegisterViewModel()
        {
            this.WhenAnyValue(x => x.Reading, x => x.PreviousReading, (reading, previous) => previous != null && reading != previous)
                .ToPropertyEx(this, x => x.IsDirty);
            this.WhenAnyValue(x => x.Reading, string.IsNullOrWhiteSpace)
                .ToPropertyEx(this, x => x.IsReadingEmpty, true);
            this.WhenAnyValue(x => x.IsDirty).Where(dirty => dirty).Subscribe(_ => HasValidationError = false);
        }
    }
}
