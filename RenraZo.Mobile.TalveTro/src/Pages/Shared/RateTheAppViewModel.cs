/*
 * Decides whether to show the rate-the-app panels and opens the follow-up popups. SetVisibleState
 * reads a stored result, a day counter and the date of its last update from app configuration. It
 * updates them at most once per calendar day and announces each update on
 * DataRefreshedNotifications. The Yes and NotReally commands push the positive or negative popup
 * by name. The positive popup's view model then writes a result that makes later calls hide both
 * panels.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Configuration;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class DataRefreshed
    {
        public bool HasRefreshed { get; set; }
    }

    public class RateTheAppViewModel : ReactiveObject
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAppConfiguration _appConfiguration;

        /// <summary>
        /// A plain subject with no replay, so only subscribers attached before SetVisibleState runs
        /// receive an update.
        /// </summary>
        public Subject<DataRefreshed> DataRefreshedNotifications { get; }
        
        [Reactive]
        public bool IsSuccessVisible { get; set; }

        [Reactive] 
        public bool IsIntermittentVisible { get; set; }

        public ReactiveCommand<Unit, Unit> Yes { get; protected set; }

        public ReactiveCommand<Unit, Unit> NotReally { get; protected set; }

        public RateTheAppViewModel(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider,
                                        IStateAwarePopups stateAwarePopups, IAppConfiguration appConfiguration)
        {
            _schedulerProvider = schedulerProvider;
            _stateAwarePopups = stateAwarePopups;
            _appConfiguration = appConfiguration;

            Yes = ReactiveCommand.CreateFromTask(_ => OnYes(), outputScheduler: _schedulerProvider.MainThread);
            Yes.ThrownExceptions.Subscribe(errorReporter.TrackError);

            NotReally = ReactiveCommand.CreateFromTask(_ => OnNotReally(), outputScheduler: _schedulerProvider.MainThread);
            NotReally.ThrownExceptions.Subscribe(errorReporter.TrackError);

            DataRefreshedNotifications = new Subject<DataRefreshed>();

            // Must come after the subject is created, because SetVisibleState can call OnNext on
            // it. The emission from this constructor call reaches no subscriber.
            SetVisibleState();
        }

        public void SetVisibleState()
        {
            if (string.IsNullOrEmpty(_appConfiguration.RateTheAppResult))
            {
                IsSuccessVisible = true;

                // Once two days have been counted, the next call on a new day shows the
                // intermittent panel and resets the counter. Example: a new day moves the count
                // from 0 to 1, another moves it to 2, and the third new day shows the panel and
                // sets the count back to 0.
                if (_appConfiguration.RateTheAppCount >= 2)
                {
                    if (_appConfiguration.RateTheAppDate.Date != DateTime.Now.Date)
                    {
                        IsIntermittentVisible = true;
                        _appConfiguration.RateTheAppCount = 0;
                        _appConfiguration.RateTheAppDate = DateTime.Now;
                        DataRefreshedNotifications.OnNext(new DataRefreshed { HasRefreshed = true });
                        return;
                    }
                }

                // Only the date part is compared, so repeated calls on the same day leave the
                // counter, the date and IsIntermittentVisible unchanged.
                if (_appConfiguration.RateTheAppDate.Date != DateTime.Now.Date)
                {
                    IsIntermittentVisible = false;

                    _appConfiguration.RateTheAppCount++;
                    _appConfiguration.RateTheAppDate = DateTime.Now;
                    DataRefreshedNotifications.OnNext(new DataRefreshed {HasRefreshed = true});
                }
            }
            else
            {
                IsIntermittentVisible = false;
                IsSuccessVisible = false;
            }
        }

        private async Task OnYes()
        {
            await _stateAwarePopups.PushAsync("RateTheAppPositivePopup", true);
        }

        private async Task OnNotReally()
        {
            await _stateAwarePopups.PushAsync("RateTheAppNegativePopup", true);
        }
    }
}
