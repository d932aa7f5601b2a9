/*
 * Builds an observable tree of screen text in which AppContent holds an UnsupportedApiModel and a
 * StaticMeterReadModel, each with a header, body text and a MigrationCTA. Every property is woven
 * by ReactiveUI.Fody, so replacing a nested model notifies AppContent's observers, while edits
 * inside it notify only the nested object's observers.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class UnsupportedApiModel : ReactiveObject
    {
        [Reactive]
        public string ScreenHeader { get; set; }

        [Reactive]
        public string ScreenText { get; set; }

        [Reactive]
        public MigrationCTA Cta { get; set; }
    }

    public class StaticMeterReadModel : ReactiveObject
    {
        [Reactive]
        public string ScreenHeader { get; set; }

        [Reactive]
        public string ScreenText { get; set; }

        [Reactive]
        public MigrationCTA Cta { get; set; }

        [Reactive]
        public string CheckServiceButtonText { get; set; }
    }

    public class AppContent: ReactiveObject
    {
        [Reactive]
        public UnsupportedApiModel UnsupportedApi { get; set; }

        [Reactive]
        public StaticMeterReadModel StaticMeterRead { get; set; }
    }
}
