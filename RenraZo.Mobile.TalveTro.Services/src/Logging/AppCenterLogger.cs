/*
 * Reports errors and analytics events to App Center, but only for users whose analytics opt-in is
 * true. Start launches the SDK with Analytics and Crashes, enables it and sets the user id; Stop
 * sets the user id again and then disables the SDK. On iOS, Stop moves the install-id preference
 * into a field and removes it, and a later Start on the same instance writes it back if the key is
 * absent. Each TrackError and TrackEvent overload checks opt-in itself and ends in the dictionary
 * overload, which adds AppId and ConfigEnvironment before sending.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure;
using Xam = Xamarin.Essentials;

namespace RenraZo.Mobile.TalveTro.Services.Logging
{
    public class AppCenterLogger : IErrorReporter, IAppCentreAnalyticsTracker
    {
        protected readonly IAppConfiguration _appConfiguration;
        protected readonly global::Xamarin.Essentials.Interfaces.IDeviceInfo _deviceInfo;

        private const string MSInstallIdKey = "MSInstallId";
        private const string AppIdentifier = "talvetro.mobile";

        /// <summary>
        /// Read once in the constructor, so every report from this instance carries the same
        /// environment value.
        /// </summary>
        private readonly string _configEnvironment; 
        /// <summary>
        /// Filled only by Stop on iOS. Because it is an instance field, the value only carries over
        /// from Stop to a later Start on this same object.
        /// </summary>
        private string MSInstallId = string.Empty;

        public AppCenterLogger(IAppConfiguration appConfiguration, global::Xamarin.Essentials.Interfaces.IDeviceInfo deviceInfo)
        {
            _appConfiguration = appConfiguration;
            _deviceInfo = deviceInfo;
            _configEnvironment = ConfigCollection.GetConfigValue("ConfigEnvironment");
        }

        public async Task Start()
        {
            AppCenter.Start($"{ConfigCollection.GetConfigValue("AppCenterAppIds")}",
                            typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Crashes));
            await AppCenter.SetEnabledAsync(true);

            //https://learn.microsoft.com/en-us/appcenter/distribution/preferences#persistent-data
            if (_deviceInfo.Platform == Xam.DevicePlatform.iOS)
            {
                //https://learn.microsoft.com/en-us/appcenter/distribution/#persistent-data-on-ios
                if (MSInstallId != string.Empty)
                { 
                    // An existing key is never overwritten, so only a missing preference is
                    // restored.
                    if (!Xam.Preferences.ContainsKey(MSInstallIdKey))
                    {
                        Xam.Preferences.Set(MSInstallIdKey, MSInstallId);
                    }
                }
            }

            // Any failure while setting the user id is swallowed, so Start still completes.
            try
            {
                AppCenter.SetUserId(_appConfiguration.LogId);
            }
            catch
            {
            }

        }

        public async Task Stop()
        {
            try
            {
                AppCenter.SetUserId(_appConfiguration.LogId);
                if (_deviceInfo.Platform == Xam.DevicePlatform.iOS)
                {
                    //https://learn.microsoft.com/en-us/appcenter/distribution/#persistent-data-on-ios
                    if (Xam.Preferences.ContainsKey(MSInstallIdKey))
                    {
                        // This falls back to an empty string, which Start treats as nothing to
                        // restore.
                        MSInstallId = Xam.Preferences.Get(MSInstallIdKey, string.Empty);
                        Xam.Preferences.Remove(MSInstallIdKey);
                    }
                }
            }
            catch
            {
            }
            // Runs even if the block above threw, because that block swallows its own exceptions.
            await AppCenter.SetEnabledAsync(false);
        }

        /// <summary>
        /// The "is" checks also match subclasses of both exception types.
        /// </summary>
        private bool Ignored(Exception exception)
        {
            var timedOut = exception is TaskCanceledException;
            var missingAccessToken = exception is MissingAccessTokenException;
            return timedOut || missingAccessToken;
        }

        public void TrackError(Exception exception)
        {
            // UserOptedInToAnalytics is nullable: null gives !null = null, and null ?? true =
            // true, so it returns; false also returns; only true continues.
            if (!_appConfiguration.UserOptedInToAnalytics ?? true)
                return;

            if (Ignored(exception))
                return;

            // This filter exists only in the two convenience overloads. Calling the dictionary
            // overload directly still reports these exceptions.
            if (exception is AccessTokenException) //service thinks we are logged out so send us back to the login flow
                return;

            this.TrackError(exception, new Dictionary<string, string>());
        }

        public void TrackError(Exception exception, string propertyName, string propertyValue)
        {
            if (!_appConfiguration.UserOptedInToAnalytics ?? true)
                return;

            if (Ignored(exception))
                return;

            if (exception is AccessTokenException) //service thinks we are logged out so send us back to the login flow
                return;

            this.TrackError(exception,
                            new Dictionary<string, string>
                            {
                                {propertyName, propertyValue}
                            });
        }

        public void TrackError(Exception exception, Dictionary<string,string> properties)
        {
            if (!_appConfiguration.UserOptedInToAnalytics ?? true)
                return;

            if (Ignored(exception))
                return;

            // These keys are written into the caller's dictionary and replace any values already
            // stored under them.
            properties["AppId"] = AppIdentifier;
            properties["ConfigEnvironment"] = _configEnvironment;
            Crashes.TrackError(exception, properties);
        }

        public virtual void TrackEvent(string eventName)
        {
            if (!_appConfiguration.UserOptedInToAnalytics ?? true)
                return;

            TrackEvent(eventName, new Dictionary<string, string>());
        }

        public virtual void TrackEvent(string eventName, string propertyName, string propertyValue)
        {
            if (!_appConfiguration.UserOptedInToAnalytics ?? true)
                return;

            TrackEvent(eventName,
                       new Dictionary<string, string>
                       {
                           {propertyName, propertyValue}
                       });
        }

        public void TrackEvent(string eventName, Dictionary<string, string> properties)
        {
            if (!_appConfiguration.UserOptedInToAnalytics ?? true)
                return;

            properties["AppId"] = AppIdentifier;
            properties["ConfigEnvironment"] = _configEnvironment;
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(eventName, properties);
        }
    }
}
