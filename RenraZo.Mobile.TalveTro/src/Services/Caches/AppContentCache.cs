/*
 * Fetches the app-wide screen texts under one fixed content key and keeps them as an AppContent
 * model. Load and Refresh call the content query's get and refresh methods on the thread pool.
 * Each result is copied field by field into model types and set as Content on the main thread,
 * followed by an AppContentAvailable notice. Failures are reported and announced with
 * AppContentError, and Content is left as it was. IsBusy is true while either command runs.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Services.Queries.UnsupportedApi;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    /// <summary>
    /// The texts of the unsupported-version and meter-reading-unavailable screens from the content
    /// service. They belong to the app, not the user, so logout and site changes keep them.
    /// </summary>
    public class AppContentCache : ReactiveObject, IAppContentCache
    {
        /// <summary>
        /// Used for both the stored and the refreshed fetch, so they read and write the same entry.
        /// </summary>
        private const string CacheKey = "content/mobile_app_eol";

        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAppContentQuery _appContentQuery;
        private readonly Subject<AppContentAvailable> _appContentNotifications = new Subject<AppContentAvailable>();
        private readonly Subject<AppContentError> _appContentErrorNotifications = new Subject<AppContentError>();

        public IObservable<AppContentAvailable> AppContentNotifications => _appContentNotifications;
        public IObservable<AppContentError> AppContentErrorNotifications => _appContentErrorNotifications;

        [Reactive]
        public AppContent Content { get; set; }

        [ObservableAsProperty]
        public bool IsBusy { get; }

        public ReactiveCommand<Unit, AppContentDto> Load { get; }
        public ReactiveCommand<Unit, AppContentDto> Refresh { get; }

        public AppContentCache(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, IAppContentQuery appContentQuery)
        {
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _appContentQuery = appContentQuery;

            // The query has no busy flag of its own, so busy means a command is running.
            Load = ReactiveCommand.CreateFromObservable(() => _appContentQuery.GetContent(CacheKey), outputScheduler: _schedulerProvider.ThreadPool);
            // Errors from the query arrive here, not in the Load subscription below.
            Load.ThrownExceptions.Subscribe(Content_OnError);
            Load.Subscribe(Content_OnNext);

            Refresh = ReactiveCommand.CreateFromObservable(() => _appContentQuery.RefreshContent(CacheKey), outputScheduler: _schedulerProvider.ThreadPool);
            Refresh.ThrownExceptions.Subscribe(Content_OnError);
            Refresh.Subscribe(Content_OnNext);

            // Combined with OR: busy from the start of either command until both have finished.
            this.WhenAnyObservable(x => x.Load.IsExecuting, x => x.Refresh.IsExecuting, (x, y) => x || y)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);
        }

        private void Content_OnNext(AppContentDto content)
        {
            // A null response or entry still yields a non-null AppContent whose two sections are
            // null.
            var entry = content?.Entry;
            // Each section is built only when the response has it. Both copy the header, text and
            // CTA, and the meter-reading section also copies its check-service button text.
            var appContent = new AppContent
            {
                UnsupportedApi = entry?.UnsupportedApi == null ? null : new UnsupportedApiModel
                {
                    ScreenHeader = entry.UnsupportedApi.ScreenHeader,
                    ScreenText = entry.UnsupportedApi.ScreenText,
                    Cta = ToCta(entry.UnsupportedApi.Cta)
                },
                StaticMeterRead = entry?.StaticMeterRead == null ? null : new StaticMeterReadModel
                {
                    ScreenHeader = entry.StaticMeterRead.ScreenHeader,
                    ScreenText = entry.StaticMeterRead.ScreenText,
                    Cta = ToCta(entry.StaticMeterRead.Cta),
                    CheckServiceButtonText = entry.StaticMeterRead.CheckServiceButtonText
                }
            };

            // Content changes on the main thread because it raises change notices there; the
            // notice follows, so listeners read the new value.
            _schedulerProvider.MainThread.Schedule(() =>
            {
                Content = appContent;
                _appContentNotifications.OnNext(new AppContentAvailable());
            });
        }

        /// <summary>
        /// A missing CTA stays null instead of becoming an empty one.
        /// </summary>
        private static MigrationCTA ToCta(Cta cta) => cta == null ? null : new MigrationCTA
        {
            PrimaryCtaText = cta.PrimaryCtaText,
            PrimaryCtaDestination = cta.PrimaryCtaDestination,
            LinkCtaText = cta.LinkCtaText,
            LinkCtaDestination = cta.LinkCtaDestination
        };

        /// <summary>
        /// The screens keep the texts they had; the content service is not the user's account, so
        /// no error screen follows.
        /// </summary>
        private void Content_OnError(Exception e)
        {
            _errorReporter.TrackError(e);
            _appContentErrorNotifications.OnNext(new AppContentError());
        }
    }
}
