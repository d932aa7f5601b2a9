/*
 * Defines the observable model tree for migration text, in which MigrationContent holds a
 * dashboard banner model, a post-migration model and a list of in-progress screens. The
 * post-migration model and each screen carry a MigrationCTA with a primary action and a link
 * action, each given as text plus a destination. Every property is woven by ReactiveUI.Fody, so
 * each setter raises change notifications for bindings.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class MigrationCTA : ReactiveObject
    {
        [Reactive] public string PrimaryCtaText { get; set; }
        [Reactive] public string PrimaryCtaDestination { get; set; }
        [Reactive] public string LinkCtaText { get; set; }
        [Reactive] public string LinkCtaDestination { get; set; }
    }

    public class PostMigrationModel : ReactiveObject
    {
        [Reactive]
        public string Title { get; set; }

        [Reactive]
        public string Text { get; set; }

        [Reactive]
        public string LogoutText { get; set; }

        [Reactive]
        public MigrationCTA Cta { get; set; }
    }

    public class MigrationInProgressModel : ReactiveObject
    {
        [Reactive]
        public string ScreenHeader { get; set; }

        [Reactive]
        public string ScreenText { get; set; }

        [Reactive]
        public MigrationCTA Cta { get; set; }
    }

    public class MigrationInProgressDashboard : ReactiveObject
    {
        [Reactive]
        public string MigrationLinkText { get; set; }

        [Reactive]
        public string MigrationNotificationText { get; set; }

        [Reactive]
        public string MigrationNotificationIcon { get; set; }
    }

    public class MigrationContent : ReactiveObject
    {
        [Reactive]
        public MigrationInProgressDashboard Dashboard { get; set; }

        [Reactive]
        public PostMigrationModel PostMigration { get; set; }

        /// <summary>
        /// Assigning a new collection raises a property change, while adding or removing items
        /// raises only the collection's own change events, so observers may need to watch both.
        /// </summary>
        [Reactive]
        public ObservableCollection<MigrationInProgressModel> Screens { get; set; }
    }
}
