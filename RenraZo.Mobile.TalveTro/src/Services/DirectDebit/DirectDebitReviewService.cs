/*
 * Looks up, fetches and shows a direct debit review for one account. Eligibility and review
 * content are read through two queries, each given its own per-account cache key. The eligibility
 * result string is mapped onto a ReviewEligibility value. The review data is reshaped into a view
 * model with some text normalised. Opening the review resolves a page model and pushes it modally,
 * with a flag that blocks overlapping calls. IsBusy combines both queries' busy flags on the main
 * thread.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using StringEnum;

namespace RenraZo.Mobile.TalveTro.Services.DirectDebit
{
    /// <summary>
    /// GetReviewEligibleStatus matches the query result against these field names through nameof,
    /// so renaming a field changes which string it matches.
    /// </summary>
    public class ReviewEligibility : StringEnum<ReviewEligibility>
    {
        public static readonly ReviewEligibility Unknown =  Create("Unknown");
        public static readonly ReviewEligibility IsEligible =  Create("IsEligible");
        public static readonly ReviewEligibility BillingExceptionValidateRule =  Create("BillingExceptionValidateRule");
        public static readonly ReviewEligibility MoreThanTwoRegisters =  Create("MoreThanTwoRegisters");
    }

    public class DirectDebitReviewService : ReactiveObject, IDirectDebitReviewService
    {
        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IDirectDebitReviewEligibilityQuery _reviewEligibilityQuery;
        private readonly IDirectDebitReviewQuery _directDebitReviewQuery;
        private readonly IAccountsService _accountsService;
        private readonly IMigrationStatusController _migrationStatusController;
        private readonly IView _navigationService;
        private readonly IBlobCache _blobCache;
        private readonly IServiceLocator _serviceLocator;

        private DirectDebitReviewPageModel _directDebitReviewPageModel;
        /// <summary>
        /// Set only while ShowDirectDebitReviewAsync is awaiting the push, so a second call in that
        /// window returns without opening a second page.
        /// </summary>
        private bool _executingShowDirectDebit;

        [ObservableAsProperty] public bool IsBusy { get; }

        public DirectDebitReviewService(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider,
            IDirectDebitReviewEligibilityQuery reviewEligibilityQuery, IDirectDebitReviewQuery directDebitReviewQuery,
            IAccountsService accountsService, IMigrationStatusController migrationStatusController,
            IView navigationService, IBlobCache blobCache, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _reviewEligibilityQuery = reviewEligibilityQuery;
            _directDebitReviewQuery = directDebitReviewQuery;
            _accountsService = accountsService;
            _migrationStatusController = migrationStatusController;
            _navigationService = navigationService;
            _blobCache = blobCache;
            // With no locator passed in, the global ServiceLocator.Current is used to resolve the
            // page model.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // IsBusy is true while either query is busy; for example, eligibility false and review
            // true gives true. It is delivered on the main thread so bound UI updates there.
            this.WhenAnyValue(
                    x => x._reviewEligibilityQuery.IsBusy,
                    y => y._directDebitReviewQuery.IsBusy,
                    (x, y) => x || y)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: _schedulerProvider.MainThread);
        }

        /// <summary>
        /// Only the InProgress status of the selected site counts; every other status returns
        /// false.
        /// </summary>
        public bool IsMigrationInProgress()
        {
            var migrationState = _migrationStatusController.IsSiteMigrated(_accountsService.SelectedSite);
            return migrationState == AppMigrationStatus.InProgress;
        }
        
        /// <summary>
        /// Keyed per account, so for account "123" this gives
        /// "123-customer-info/direct-debit-review-eligible". It differs from the review key, so the
        /// two results are cached separately.
        /// </summary>
        private string GetEligibilityCacheKey(string accountId)
        {
            return $"{accountId}-customer-info/direct-debit-review-eligible";
        }

        private string GetReviewCacheKey(string accountId)
        {
            return $"{accountId}-customer-info/direct-debit-review";
        }

        /// <summary>
        /// The query takes an array of ids, so the single account is wrapped in one. Any exception
        /// from the query is reported and Unknown is returned. A result string that matches no
        /// case, null included, also yields Unknown.
        /// </summary>
        public async Task<ReviewEligibility> GetReviewEligibleStatus(string accountNo)
        {
            var reviewEligibility = ReviewEligibility.Unknown;
            try
            {
                var accountIds = new[] {accountNo};
                var resultEligibility = await _reviewEligibilityQuery.GetReviewEligible(accountIds,
                    GetEligibilityCacheKey(accountNo));
                switch (resultEligibility)
                {
                    case nameof(ReviewEligibility.IsEligible):
                        reviewEligibility = ReviewEligibility.IsEligible;
                        break;
                    case nameof(ReviewEligibility.BillingExceptionValidateRule):
                        reviewEligibility = ReviewEligibility.BillingExceptionValidateRule;
                        break;
                    case nameof(ReviewEligibility.MoreThanTwoRegisters):
                        reviewEligibility = ReviewEligibility.MoreThanTwoRegisters;
                        break;
                    default:
                        reviewEligibility = ReviewEligibility.Unknown;
                        break;
                }
            }
            catch (Exception e)
            {
                _errorReporter.TrackError(e);
            }

            return reviewEligibility;
        }

        /// <summary>
        /// There is no catch here, so query failures reach the caller. SubHeaderFuelType,
        /// SubHeaderDdAmount and ReviewAmountBreakDown must be non-null, or a
        /// NullReferenceException is thrown. The amount sub-header is lower-cased before
        /// ToSentenceCase is applied.
        /// </summary>
        public async Task<DirectDebitReviewViewModel> GetDirectDebitReview(string accountNo)
        {
            var accountIds = new[] {accountNo};
            var reviewAmountDto = await _directDebitReviewQuery.GetDirectDebitReview(accountIds,
                GetReviewCacheKey(accountNo));

            var reviewAmount = new DirectDebitReviewViewModel
            {
                Header = reviewAmountDto.Header,
                SubHeaderFuelType = reviewAmountDto.SubHeaderFuelType.ToUpper(),
                FirstParagraph = reviewAmountDto.FirstParagraph,
                SubHeaderDdAmount = reviewAmountDto.SubHeaderDdAmount.ToLower().ToSentenceCase(),
                SecondParagraph = reviewAmountDto.SecondParagraph,
                SubHeaderRecommendedPayment = reviewAmountDto.SubHeaderRecommendedPayment,
                CanAmendAmount = reviewAmountDto.CanAmendAmount,
                ReviewAmountBreakDown = new ReviewAmountBreakDownViewModel
                {
                    PredictedUsage = reviewAmountDto.ReviewAmountBreakDown.PredictedUsage,
                    PredictedUsageValue = reviewAmountDto.ReviewAmountBreakDown.PredictedUsageValue,
                    OwedAmount = reviewAmountDto.ReviewAmountBreakDown.OwedAmount,
                    OwedAmountValue = reviewAmountDto.ReviewAmountBreakDown.OwedAmountValue,
                    RemainingPayments = reviewAmountDto.ReviewAmountBreakDown.RemainingPayments,
                    RemainingPaymentsValue = reviewAmountDto.ReviewAmountBreakDown.RemainingPaymentsValue,
                    ShowOldAmount = reviewAmountDto.ReviewAmountBreakDown.ShowOldAmount,
                    OldAmount = reviewAmountDto.ReviewAmountBreakDown.OldAmount,
                    OldAmountValue = reviewAmountDto.ReviewAmountBreakDown.OldAmountValue,
                    DirectDebitPayment = reviewAmountDto.ReviewAmountBreakDown.DirectDebitPayment,
                    BreakdownAmount = reviewAmountDto.ReviewAmountBreakDown.BreakdownAmount
                }
            };

            return reviewAmount;
        }

        /// <summary>
        /// A null or empty account number does nothing. Only the review entry is invalidated; the
        /// cached eligibility result for the account stays.
        /// </summary>
        public void ClearAkavacheCache(string accountNo)
        {
            if (string.IsNullOrEmpty(accountNo))
            {
                return;
            }

            _blobCache.Invalidate(GetReviewCacheKey(accountNo));
        }

        /// <summary>
        /// Returns silently when no site is selected, when the site has no accounts, or when the
        /// matching account is missing or not Active. Otherwise it wraps the account with an empty
        /// payment method and hands it to the other overload.
        /// </summary>
        public async Task ShowDirectDebitReviewAsync(string accountNo)
        {
            if (_accountsService.SelectedSite == null || _accountsService.SelectedSite.Accounts == null)
            {
                return;
            }

            var account = _accountsService.SelectedSite.Accounts.FirstOrDefault(a => a.AccountNo == accountNo);
            if (account == null || account.Status != AccountStatus.Active)
            {
                return;
            }

            var directDebitAccountViewModel = new DirectDebitAccountViewModel
            {
                AccountViewModel = account, PaymentMethod = string.Empty
            };

            await ShowDirectDebitReviewAsync(directDebitAccountViewModel);
        }

        /// <summary>
        /// A new page model is resolved on each call and kept in a field. The flag is reset in
        /// finally, so a failed push does not block later calls.
        /// </summary>
        public async Task ShowDirectDebitReviewAsync(DirectDebitAccountViewModel directDebitAccountViewModel)
        {
            if (_executingShowDirectDebit)
            {
                return;
            }

            _executingShowDirectDebit = true;

            try
            {
                _directDebitReviewPageModel = _serviceLocator.GetInstance<DirectDebitReviewPageModel>();
                _directDebitReviewPageModel.DirectDebitAccount = directDebitAccountViewModel;
                await _navigationService.PushModal(_directDebitReviewPageModel);
            }
            finally
            {
                _executingShowDirectDebit = false;
            }
        }
    }
}
