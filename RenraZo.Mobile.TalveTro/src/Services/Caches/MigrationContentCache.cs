/*
 * Holds the migration content that the app shows and keeps it current. It starts from built-in
 * default text, then replaces that with whatever the content query returns. The Load and Refresh
 * commands run the query on the thread pool under one fixed key. Each result is mapped by
 * UpdateContent into Content and into four keyed in-progress page view models, which are rebuilt
 * on the main thread before a MigrationContentAvailable notification is pushed. Failures from
 * either command or from mapping go through Content_OnError. HasActivated picks which of two
 * post-migration models Content exposes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommonServiceLocator;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Migration;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    /// <summary>
    /// A ReactiveObject, so the [Reactive] and [ObservableAsProperty] members below raise change
    /// notifications that WhenAnyValue in the constructor can observe.
    /// </summary>
    public class MigrationContentCache : ReactiveObject, IMigrationContentCache
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly IView _navigationService;
        private readonly IBrowser _browser;
        private readonly IMigrationContentQuery _migrationContentQuery;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IMigrationInProgressPagePresenter _migrationInProgressPagePresenter;
        /// <summary>
        /// Resolved in the constructor: the injected locator is used if given, otherwise
        /// ServiceLocator.Current. Only pages three and four receive it.
        /// </summary>
        private readonly IServiceLocator _serviceLocator;

        /// <summary>
        /// The two post-migration variants. Content.PostMigration points at one of them, chosen by
        /// HasActivated; the other is kept so the choice can be switched later.
        /// </summary>
        private PostMigrationModel _unactivatedPostMigrationModel;
        private PostMigrationModel _activatedPostMigrationModel;

        /// <summary>
        ///     Stream of all new content.
        /// </summary>
        public IObservable<MigrationContentAvailable> MigrationContentNotifications => _migrationContentNotifications;

        /// <summary>
        ///     All notifications when content refreshes are unsuccessful.
        /// </summary>
        public IObservable<MigrationContentError> MigrationContentErrorNotifications => _migrationContentErrorNotifications;

        /// <summary>
        /// Plain subjects that are never completed. Subscribers only get notifications raised after
        /// they subscribe, so one attached after the first default-data notification misses it.
        /// </summary>
        private readonly Subject<MigrationContentAvailable> _migrationContentNotifications;
        private readonly Subject<MigrationContentError> _migrationContentErrorNotifications;

        /// <summary>
        /// Shared by the SourceCache and by each UpdateCache call, so every in-progress view model
        /// is keyed by its ScreenId (One to Four).
        /// </summary>
        private static readonly Func<MigrationInProgressViewModel, MigrationInProgressScreenId> KeySelector = inProgress => inProgress.ScreenId;

        /// <summary>
        /// Holds at most one view model per screen id. Each rebuild supplies the same four keys.
        /// </summary>
        public SourceCache<MigrationInProgressViewModel, MigrationInProgressScreenId> InProgressViews { get; }

        /// <summary>
        /// Flipping this swaps Content.PostMigration between the activated and unactivated models
        /// through the subscription at the end of the constructor.
        /// </summary>
        [Reactive]
        public bool HasActivated { get; set; }

        /// <summary>
        /// Mirrors the query's IsBusy on the main thread. It also gates Load and Refresh, so
        /// neither can start while the query reports busy.
        /// </summary>
        [ObservableAsProperty]
        public bool IsBusy { get; }

        [Reactive]
        public MigrationContent Content { get; set; }

        /// <summary>
        /// Emits the DTO returned by GetContent. Results are delivered through Content_OnNext and
        /// errors through Content_OnError.
        /// </summary>
        public ReactiveCommand<Unit, MigrationContentDto> Load { get; }

        /// <summary>
        /// Same as Load, but calls RefreshContent on the query.
        /// </summary>
        public ReactiveCommand<Unit, MigrationContentDto> Refresh { get; }

        /// <summary>
        /// Can only execute while Load or Refresh is executing. Running it ends their in-flight
        /// query streams through TakeUntil.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        public MigrationContentCache(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IApiErrorHandler apiErrorHandler,
            IView navigationService,
            IBrowser browser,
            IMigrationContentQuery migrationContentQuery,
            IAppConfiguration appConfiguration,
            IMigrationInProgressPagePresenter migrationInProgressPagePresenter,
            IServiceLocator serviceLocator = null)
        {
            InProgressViews = new SourceCache<MigrationInProgressViewModel, MigrationInProgressScreenId>(KeySelector);
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _apiErrorHandler = apiErrorHandler;
            _navigationService = navigationService;
            _browser = browser;

            _migrationContentQuery = migrationContentQuery;
            _appConfiguration = appConfiguration;
            _migrationInProgressPagePresenter = migrationInProgressPagePresenter;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            _migrationContentNotifications = new Subject<MigrationContentAvailable>();
            _migrationContentErrorNotifications = new Subject<MigrationContentError>();

            // Must run before the HasActivated subscription below, because that subscription fires
            // at once with the current value and writes to Content, which would otherwise still be
            // null.
            SetDefaultData();

            // The property path runs through the query field, so IsBusy follows whatever busy
            // changes the query itself publishes.
            this.WhenAnyValue(x => x._migrationContentQuery.IsBusy)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: _schedulerProvider.MainThread);

            // The factory lambda runs per execution, so it reads CancelInFlightQueries then. That
            // property is still null at this point in the constructor but is assigned before any
            // command can run.
            Load = ReactiveCommand.CreateFromObservable(
                () => _migrationContentQuery.GetContent(GetCacheKey())
                    .TakeUntil(CancelInFlightQueries),
                this.WhenAnyValue(x => x.IsBusy)
                    .Select(x => !x),
                _schedulerProvider.ThreadPool);
            // Without these subscriptions a failing query would reach ReactiveUI's default
            // exception handler. Here it is routed to the same error path as mapping failures.
            Load.ThrownExceptions.Subscribe(Content_OnError);
            Load.Subscribe(Content_OnNext);

            // Mirrors Load in gating, cancellation and output scheduler, so both commands feed one
            // result path.
            Refresh = ReactiveCommand.CreateFromObservable(
                () => _migrationContentQuery.RefreshContent(GetCacheKey())
                    .TakeUntil(CancelInFlightQueries),
                this.WhenAnyValue(x => x.IsBusy)
                    .Select(x => !x),
                _schedulerProvider.ThreadPool);
            Refresh.ThrownExceptions.Subscribe(Content_OnError);
            Refresh.Subscribe(Content_OnNext);

            // The canExecute ORs the two IsExecuting streams. For example, Load running and
            // Refresh idle gives true | false = true, so cancelling is allowed.
            CancelInFlightQueries = ReactiveCommand.Create(() => { },
                this.WhenAnyObservable(
                    x => x.Load.IsExecuting,
                    x => x.Refresh.IsExecuting,
                    (x, y) => x | y));

            // Distinct passes each value only the first time it is seen, so each of true and false
            // triggers the swap at most once.
            this
                .WhenAnyValue(x => x.HasActivated)
                .Distinct()
                .Subscribe(a =>
                {
                    // Only replaces the PostMigration reference on the existing Content; Dashboard
                    // and Screens are left untouched.
                    Content.PostMigration = a ? _activatedPostMigrationModel : _unactivatedPostMigrationModel;
                });
        }

        /// <summary>
        /// Fills Content with built-in text so the UI has something to show before any query result
        /// arrives. It then builds the view models the same way UpdateContent does.
        /// </summary>
        private void SetDefaultData()
        {
            // The default unactivated model. Its destination is a web address, unlike the
            // activated model's destination.
            _unactivatedPostMigrationModel = new PostMigrationModel
            {
                Title = "Get started with\nVELVELIO",
                Text =
                    "You’ve probably heard that Northfield Energy Services is now part of the VELVELIO family. We’re on a mission to make energy cheaper, greener and simpler.\n\nThat means simplifying our online experience.\n\nYou can now use the VELVELIO Energy app to send your meter readings, view your energy usage, adjust your Direct Debit and more.",
                LogoutText = "Log out",
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = "Take the next step",
                    PrimaryCtaDestination = "https://my.newsupplier.example/request-access?utm_medium=mobile-app&utm_source=northfield&utm_campaign=velvelio-move-post&utm_content=app-modal",
                }
            };

            // Never replaced by UpdateContent, so the activated variant always keeps these
            // defaults.
            _activatedPostMigrationModel = new PostMigrationModel
            {
                Title = "Start using the\nVELVELIO Energy app",
                Text = "Last year, Northfield Energy Services became part of the VELVELIO family. We’re proud to share the same mission to bring clean, affordable energy to all.\n\nAs you’ve activated your new VELVELIO account, you can now use the VELVELIO Energy app to send your meter readings, view your energy usage, adjust your Direct Debit and more. It’s still the easiest way to manage your energy account.",
                LogoutText = "Log out",
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = "Get the app",
                    PrimaryCtaDestination = "VelvelioApp",
                }
            };

            // Default dashboard banner text.
            var dashboard = new MigrationInProgressDashboard
            {
                MigrationNotificationText = "You'll be moving to VELVELIO Energy soon.",
                MigrationLinkText = "Find out more.",
            };

            // Four default screens in fixed order. The view model step below reads them by
            // position 0 to 3, so the order here decides which text each page shows.
            var migrationInProgressModels = new ObservableCollection<MigrationInProgressModel>();
            var screenOne = new MigrationInProgressModel
            {
                ScreenHeader = "Your account is moving",
                ScreenText = "Last year, Northfield Energy Services became part of the VELVELIO family. We’re proud to share the same mission of clean, affordable energy for all.\n\nNow, we're moving your Northfield account to VELVELIO Energy. You don't need to do anything – this won't change your energy supply, meters, or prices. VELVELIO Energy are as passionate as Northfield about providing excellent customer service you can count on.",
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = "What happens next?",
                    PrimaryCtaDestination = string.Empty,
                    LinkCtaText = "Read more on our question and answer page.",
                    LinkCtaDestination = string.Empty,
                }
            };
            migrationInProgressModels.Add(screenOne);

            var screenTwo = new MigrationInProgressModel
            {
                ScreenHeader = "Here’s what happens next",
                ScreenText = "During the move you’ll still be able to give meter readings, make payments, and view bills. But for a short time you won’t be able to set up or amend your Direct Debit, change your tariff, or book a smart meter installation.\n\nOnce your new VELVELIO Energy account is ready, you’ll be able to access all these features and more. ",
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = "Tell me more",
                    PrimaryCtaDestination = string.Empty,
                    LinkCtaText = string.Empty,
                    LinkCtaDestination = string.Empty,
                }
            };
            migrationInProgressModels.Add(screenTwo);

            var screenThree = new MigrationInProgressModel
            {
                ScreenHeader = "Here’s what you’ll get",
                ScreenText = "When your new VELVELIO Energy account is ready, you’ll have 100% renewable electricity as standard.\n\nYou’ll also have a tree planted for you every year, as part of VELVELIO’s partnership with the Woodland Trust.\n\nAnd you’ll get the same excellent service, speaking to the same people you always have - you’ll just hear “Welcome to VELVELIO” instead.",
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = "When will I know?",
                    PrimaryCtaDestination = string.Empty,
                    LinkCtaText = string.Empty,
                    LinkCtaDestination = string.Empty,
                }
            };
            migrationInProgressModels.Add(screenThree);

            var screenFour = new MigrationInProgressModel
            {
                ScreenHeader = "We’ll be in touch",
                ScreenText = "From start to finish, your move should take just over 2 weeks. Look out for a letter or an email welcoming you to VELVELIO Energy. This will tell you when your online account is ready. Our question and answer page has more about VELVELIO, your move, and the benefits you’ll get.",
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = "Go to your energy summary",
                    PrimaryCtaDestination = string.Empty,
                    LinkCtaText = "If you have any questions, you can also visit our Q & A page.",
                    LinkCtaDestination = string.Empty,
                }
            };
            migrationInProgressModels.Add(screenFour);

            // Content gets a new instance here. Later updates change its properties instead of
            // replacing the object.
            Content = new MigrationContent
            {
                PostMigration = _unactivatedPostMigrationModel,
                Dashboard = dashboard,
                Screens = migrationInProgressModels,
            };

            // Scheduled rather than run inline, so the view models are created on the main thread.
            // The lambda reads Content.Screens when it runs, not when it is scheduled.
            _schedulerProvider.MainThread.Schedule(
                _ =>
                {
                    var listOfInProgressViewModels = new List<MigrationInProgressViewModel>();

                    // Pages one and two take six dependencies. Pages three and four also take the
                    // app configuration and service locator.
                    var pageOneViewModel = new InProgressPageOneViewModel(
                        _migrationInProgressPagePresenter,
                        _errorReporter,
                        _analyticsTracker,
                        _schedulerProvider,
                        _navigationService,
                        _browser)
                    {
                        ScreenId = MigrationInProgressScreenId.One,
                        Model = Content.Screens.ElementAt(0),
                    };
                    listOfInProgressViewModels.Add(pageOneViewModel);

                    var pageTwoViewModel = new InProgressPageTwoViewModel(
                        _migrationInProgressPagePresenter,
                        _errorReporter,
                        _analyticsTracker,
                        _schedulerProvider,
                        _navigationService,
                        _browser)
                    {
                        ScreenId = MigrationInProgressScreenId.Two,
                        Model = Content.Screens.ElementAt(1),
                    };
                    listOfInProgressViewModels.Add(pageTwoViewModel);

                    var pageThreeViewModel = new InProgressPageThreeViewModel(
                        _migrationInProgressPagePresenter,
                        _errorReporter,
                        _analyticsTracker,
                        _schedulerProvider,
                        _navigationService,
                        _browser,
                        _appConfiguration,
                        _serviceLocator)
                    {
                        ScreenId = MigrationInProgressScreenId.Three,
                        Model = Content.Screens.ElementAt(2),
                    };
                    listOfInProgressViewModels.Add(pageThreeViewModel);

                    var pageFourViewModel = new InProgressPageFourViewModel(
                        _migrationInProgressPagePresenter,
                        _errorReporter,
                        _analyticsTracker,
                        _schedulerProvider,
                        _navigationService,
                        _browser,
                        _appConfiguration,
                        _serviceLocator)
                    {
                        ScreenId = MigrationInProgressScreenId.Four,
                        Model = Content.Screens.ElementAt(3),
                    };
                    listOfInProgressViewModels.Add(pageFourViewModel);

                    // Passing the same KeySelector makes these four entries line up with the
                    // cache's keys by ScreenId.
                    InProgressViews.UpdateCache(listOfInProgressViewModels, KeySelector);

                    // Sent only after InProgressViews has been updated, so a subscriber reacting
                    // to it sees the new view models.
                    _migrationContentNotifications.OnNext(new MigrationContentAvailable());
                });
        }

        /// <summary>
        /// A constant, so Load and Refresh always query the same cache entry.
        /// </summary>
        private string GetCacheKey()
        {
            return "content/migration";
        }

        /// <summary>
        /// Wrapping the mapping means a malformed DTO (for example a null Entry) is reported like a
        /// failed query instead of throwing inside the command's result subscription.
        /// </summary>
        private void Content_OnNext(MigrationContentDto content)
        {
            try
            {
                UpdateContent(content);
            }
            catch (Exception e)
            {
                // A mapping failure leaves Content holding whatever was set before the failing
                // line.
                Content_OnError(e);
            }
        }

        /// <summary>
        /// Maps a fetched DTO onto the cached state. It rebuilds only the unactivated
        /// post-migration model, the dashboard and the screens, then repeats the main-thread view
        /// model rebuild.
        /// </summary>
        private void UpdateContent(MigrationContentDto content)
        {
            // The post-migration link destination is not copied here, so this CTA's
            // LinkCtaDestination stays unset.
            _unactivatedPostMigrationModel = new PostMigrationModel
            {
                Title = content.Entry.PostMigrationSplashPage.SplashTitle,
                Text = content.Entry.PostMigrationSplashPage.SplashText,
                LogoutText = content.Entry.PostMigrationSplashPage.LogOutText,
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = content.Entry.PostMigrationSplashPage.Cta.PrimaryCtaText,
                    PrimaryCtaDestination = content.Entry.PostMigrationSplashPage.Cta.PrimaryCtaDestination,
                    LinkCtaText = content.Entry.PostMigrationSplashPage.Cta.LinkCtaText,
                }
            };

            var dashboard = new MigrationInProgressDashboard
            {
                MigrationLinkText = content.Entry.Dashboard.MigrationLinkText,
                MigrationNotificationText = content.Entry.Dashboard.MigrationNotificationText,
            };

            // The DTO's screen list is read at indexes 0 to 3 and must hold at least four entries,
            // each with a non-null Cta. Entries beyond the fourth are ignored.
            var migrationInProgressModels = new ObservableCollection<MigrationInProgressModel>();
            var screenOne = new MigrationInProgressModel
            {
                ScreenHeader = content.Entry.MigrationInProgressModalScreens[0].ScreenHeader,
                ScreenText = content.Entry.MigrationInProgressModalScreens[0].ScreenText,
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = content.Entry.MigrationInProgressModalScreens[0].Cta.PrimaryCtaText,
                    PrimaryCtaDestination = content.Entry.MigrationInProgressModalScreens[0].Cta.PrimaryCtaDestination,
                    LinkCtaText = content.Entry.MigrationInProgressModalScreens[0].Cta.LinkCtaText,
                    LinkCtaDestination = content.Entry.MigrationInProgressModalScreens[0].Cta.LinkCtaDestination,
                }
            };
            migrationInProgressModels.Add(screenOne);

            var screenTwo = new MigrationInProgressModel
            {
                ScreenHeader = content.Entry.MigrationInProgressModalScreens[1].ScreenHeader,
                ScreenText = content.Entry.MigrationInProgressModalScreens[1].ScreenText,
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = content.Entry.MigrationInProgressModalScreens[1].Cta.PrimaryCtaText,
                    PrimaryCtaDestination = content.Entry.MigrationInProgressModalScreens[1].Cta.PrimaryCtaDestination,
                    LinkCtaText = content.Entry.MigrationInProgressModalScreens[1].Cta.LinkCtaText,
                    LinkCtaDestination = content.Entry.MigrationInProgressModalScreens[1].Cta.LinkCtaDestination,
                }
            };
            migrationInProgressModels.Add(screenTwo);

            var screenThree = new MigrationInProgressModel
            {
                ScreenHeader = content.Entry.MigrationInProgressModalScreens[2].ScreenHeader,
                ScreenText = content.Entry.MigrationInProgressModalScreens[2].ScreenText,
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = content.Entry.MigrationInProgressModalScreens[2].Cta.PrimaryCtaText,
                    PrimaryCtaDestination = content.Entry.MigrationInProgressModalScreens[2].Cta.PrimaryCtaDestination,
                    LinkCtaText = content.Entry.MigrationInProgressModalScreens[2].Cta.LinkCtaText,
                    LinkCtaDestination = content.Entry.MigrationInProgressModalScreens[2].Cta.LinkCtaDestination,
                }
            };
            migrationInProgressModels.Add(screenThree);

            var screenFour = new MigrationInProgressModel
            {
                ScreenHeader = content.Entry.MigrationInProgressModalScreens[3].ScreenHeader,
                ScreenText = content.Entry.MigrationInProgressModalScreens[3].ScreenText,
                Cta = new MigrationCTA
                {
                    PrimaryCtaText = content.Entry.MigrationInProgressModalScreens[3].Cta.PrimaryCtaText,
                    PrimaryCtaDestination = content.Entry.MigrationInProgressModalScreens[3].Cta.PrimaryCtaDestination,
                    LinkCtaText = content.Entry.MigrationInProgressModalScreens[3].Cta.LinkCtaText,
                    LinkCtaDestination = content.Entry.MigrationInProgressModalScreens[3].Cta.LinkCtaDestination,
                }
            };
            migrationInProgressModels.Add(screenFour);

            // Applies the current HasActivated directly, because the HasActivated subscription
            // only fires on a change and would not pick up the rebuilt unactivated model.
            Content.PostMigration = HasActivated ? _activatedPostMigrationModel : _unactivatedPostMigrationModel;
            Content.Dashboard = dashboard;
            // Set before the scheduled block runs, so the view models below are built from these
            // new screens.
            Content.Screens = migrationInProgressModels;

            // Builds a new set of four view models on each update rather than updating the
            // existing ones' Model in place.
            _schedulerProvider.MainThread.Schedule(
                _ =>
                {
                    var listOfInProgressViewModels = new List<MigrationInProgressViewModel>();

                    var pageOneViewModel = new InProgressPageOneViewModel(
                        _migrationInProgressPagePresenter,
                        _errorReporter,
                        _analyticsTracker,
                        _schedulerProvider,
                        _navigationService,
                        _browser)
                    {
                        ScreenId = MigrationInProgressScreenId.One,
                        Model = Content.Screens.ElementAt(0),
                    };
                    listOfInProgressViewModels.Add(pageOneViewModel);

                    var pageTwoViewModel = new InProgressPageTwoViewModel(
                        _migrationInProgressPagePresenter,
                        _errorReporter,
                        _analyticsTracker,
                        _schedulerProvider,
                        _navigationService,
                        _browser)
                    {
                        ScreenId = MigrationInProgressScreenId.Two,
                        Model = Content.Screens.ElementAt(1),
                    };
                    listOfInProgressViewModels.Add(pageTwoViewModel);

                    var pageThreeViewModel = new InProgressPageThreeViewModel(
                        _migrationInProgressPagePresenter,
                        _errorReporter,
                        _analyticsTracker,
                        _schedulerProvider,
                        _navigationService,
                        _browser,
                        _appConfiguration,
                        _serviceLocator)
                    {
                        ScreenId = MigrationInProgressScreenId.Three,
                        Model = Content.Screens.ElementAt(2),
                    };
                    listOfInProgressViewModels.Add(pageThreeViewModel);

                    var pageFourViewModel = new InProgressPageFourViewModel(
                        _migrationInProgressPagePresenter,
                        _errorReporter,
                        _analyticsTracker,
                        _schedulerProvider,
                        _navigationService,
                        _browser,
                        _appConfiguration,
                        _serviceLocator)
                    {
                        ScreenId = MigrationInProgressScreenId.Four,
                        Model = Content.Screens.ElementAt(3),
                    };
                    listOfInProgressViewModels.Add(pageFourViewModel);

                    // Each ScreenId appears again in the new list, so each key gets a newly built
                    // view model.
                    InProgressViews.UpdateCache(listOfInProgressViewModels, KeySelector);

                    // Signals that fetched content is now in place, using the same notification as
                    // the defaults.
                    _migrationContentNotifications.OnNext(new MigrationContentAvailable());
                });
        }

        /// <summary>
        /// Shared by both commands' ThrownExceptions and by mapping failures. The error is tracked,
        /// then passed to the API error handler, then announced.
        /// </summary>
        private void Content_OnError(Exception e)
        {
            _errorReporter.TrackError(e);
            _apiErrorHandler.HandleException(e);
            // The notification carries no exception details; subscribers only learn that a refresh
            // failed.
            _migrationContentErrorNotifications.OnNext(new MigrationContentError());
        }
    }
}
