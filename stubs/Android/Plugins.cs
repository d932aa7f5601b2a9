// Stands in for the Android parts of Rg.Plugins.Popup, Plugin.Permissions, Plugin.CurrentActivity and Google Play services (Android.Gms.Common).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        public static void Init(Context context)
        {
            Context = context;
            IsInitialized = true;
        }

        /// <summary>The top Rg popup takes the back press if there is one (true); otherwise the handler runs (false).</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            if (Services.PopupNavigation.HandleBackPressed())
                return true;
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Plugin.Permissions
{
    using Abstractions;
    using AndroidPermission = Android.Content.PM.Permission;

    /// <summary>
    /// The Android side of the permissions plugin: RequestAsync asks through the system prompt
    /// (ActivityCompat.RequestPermissions on the current activity); the activity forwards the answer
    /// to OnRequestPermissionsResult, which completes the request and records it in DevicePermissions.
    /// A host that wants the Android prompt sets DevicePermissions.Instance.Ask = PermissionsImplementation.Current.RequestAsync.
    /// </summary>
    public class PermissionsImplementation
    {
        private readonly ConcurrentDictionary<int, TaskCompletionSource<PermissionStatus>> _pending = new ConcurrentDictionary<int, TaskCompletionSource<PermissionStatus>>();
        private int _lastCode = 0x5000;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> RequestAsync(Permission permission)
        {
            var request = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            var code = Interlocked.Increment(ref _lastCode);
            _pending[code] = request;
            // Each Permission becomes one name built from its enum name here, unlike the plugin,
            // which maps a permission to the manifest names it covers, often several.
            DeviceOs.Post(() => AndroidX.Core.App.ActivityCompat.RequestPermissions(
                CurrentActivity.CrossCurrentActivity.Current.Activity ?? DeviceOs.TopActivity,
                new[] { "android.permission." + permission.ToString().ToUpperInvariant() }, code));
            return request.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, AndroidPermission[] grantResults)
        {
            // A refusal the app may not ask about again (no rationale to show) is Disabled.
            var answers = permissions.Select((p, i) => grantResults[i] == AndroidPermission.Granted ? PermissionStatus.Granted
                : AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(null, p) ? PermissionStatus.Denied : PermissionStatus.Disabled).ToList();
            for (var i = 0; i < permissions.Length; i++)
                if (Enum.TryParse<Permission>(permissions[i].Substring(permissions[i].LastIndexOf('.') + 1), true, out var permission))
                    DevicePermissions.Instance.Answers[permission] = answers[i];
            if (_pending.TryRemove(requestCode, out var request))
                request.TrySetResult(answers.All(a => a == PermissionStatus.Granted) ? PermissionStatus.Granted
                    : answers.Contains(PermissionStatus.Disabled) ? PermissionStatus.Disabled : PermissionStatus.Denied);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Application application);
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    /// <summary>Follows the created and resumed activities once initialised.</summary>
    internal sealed class CurrentActivityImplementation : ICurrentActivity, Application.IActivityLifecycleCallbacks
    {
        private Application _application;

        public Activity Activity { get; set; }
        public Context AppContext => _application ?? Application.Context;

        public void Init(Application application)
        {
            if (_application == application)
                return;
            _application?.UnregisterActivityLifecycleCallbacks(this);
            _application = application;
            application.RegisterActivityLifecycleCallbacks(this);
        }

        public void Init(Activity activity, Bundle bundle)
        {
            Init(activity.Application);
            Activity = activity;
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;
        public void OnActivityResumed(Activity activity) => Activity = activity;

        public void OnActivityDestroyed(Activity activity)
        {
            if (Activity == activity)
                Activity = null;
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
    }

    /// <summary>The device host has no Google Play services.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// A fixed answer here, whatever the context; the real call checks the device's Google Play
        /// services and gives Success when they are usable.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.ServiceMissing;

        /// <summary>
        /// Always false here, unlike Google Play services, where ServiceMissing,
        /// ServiceVersionUpdateRequired and ServiceDisabled count as resolvable by the user.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => false;
    }
}
