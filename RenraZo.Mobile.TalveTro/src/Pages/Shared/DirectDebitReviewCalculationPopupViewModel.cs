/*
 * View model for a popup holding a direct debit review; its close command logs an analytics event,
 * then pops the popup through the state-aware popup service, with any failure sent to the error
 * reporter.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
	public class DirectDebitReviewCalculationPopupViewModel : ReactiveObject
	{
		private readonly ISchedulerProvider _schedulerProvider;
		private readonly IStateAwarePopups _stateAwarePopups;
		private readonly IAnalyticsTracker _analyticsTracker;

		public DirectDebitReviewCalculationPopupViewModel(IErrorReporter errorReporter,
			ISchedulerProvider schedulerProvider, IStateAwarePopups stateAwarePopups, IAnalyticsTracker analyticsTracker)
		{
			_schedulerProvider = schedulerProvider;
			_stateAwarePopups = stateAwarePopups;
			_analyticsTracker = analyticsTracker;

			// Results of the command are delivered on the main thread scheduler.
			Close = ReactiveCommand.CreateFromTask(
				_ => OnClose(),
				outputScheduler: _schedulerProvider.MainThread
			);

			// Without a subscriber, ReactiveUI would rethrow command exceptions through its
			// default handler.
			Close.ThrownExceptions.Subscribe(errorReporter.TrackError);
		}

		[Reactive]
		public DirectDebitReviewViewModel DirectDebitReview { get; set; }

		public ReactiveCommand<Unit, Unit> Close { get; protected set; }

		private async Task OnClose()
		{
			// Tracked before popping, so the event is recorded even if the pop fails.
			_analyticsTracker.TrackEvent("DirectDebitReviewCalculation_Close");
			await _stateAwarePopups.PopAsync();
		}
	}
}
