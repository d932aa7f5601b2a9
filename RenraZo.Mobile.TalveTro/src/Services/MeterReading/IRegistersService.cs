/*
 * Declares a read-only collection of register view models along with the account number, the meter
 * serial and its display text, and flags for load progress, success, error, dirty updates and a
 * non-empty reading. It also has a call that filters by account number and one that sets default
 * values.
 */
using System.Collections.ObjectModel;
using RenraZo.Mobile.TalveTro.Pages.Readings;

namespace RenraZo.Mobile.TalveTro.Services.MeterReading
{
    public interface IRegistersService
    {
        ReadOnlyObservableCollection<SmrRegisterViewModel> Registers { get; }

        string AccountNo { get; }

        string MeterSerialNo { get; }

        string MeterSerialDisplayText { get; }

        bool IsDirtyUpdated { get; }

        bool ReadingIsNotEmpty { get; }

        bool MeterRegistersIsBusy { get; }

        bool MeterRegistersIsSuccess { get; }

        bool MeterRegistersIsInError { get; }

        bool HidePageIndicator { get; }

        void FilterByAccountNo(string accountNo);

        void SetDefaultValues();
    }
}
