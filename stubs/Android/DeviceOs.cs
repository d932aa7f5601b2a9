// Stand-in only, not an Android API: the device's activity manager and main thread, driven by the console device host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Core.View;
using Google.Android.Material.Snackbar;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    /// <summary>
    /// Plays Android for one installed app: one task (the back stack), the app's process and its main thread.
    /// All app code runs inside <see cref="RunPending"/>, on the thread that calls it; everything else
    /// (StartActivity, Finish, Handler.Post, Xamarin.Forms' BeginInvokeOnMainThread, awaits inside app code)
    /// queues work there. The host's commands (Launch, Back, Home, OpenUri, Deliver) queue work too.
    /// </summary>
    public static class DeviceOs
    {
        private static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private static readonly ManualResetEventSlim _posted = new ManualResetEventSlim(false);
        private static readonly List<Activity> _stack = new List<Activity>();
        private static readonly List<DeviceDialog> _dialogs = new List<DeviceDialog>();
        private static List<Xamarin.Forms.Page> _shownPages = new List<Xamarin.Forms.Page>();
        private static Thread _mainThread;
        private static bool _processStarted;
        private static (Activity activity, int requestCode) _externalResultTo;
        private static bool _externalTranslucent;

        public static Assembly AppAssembly { get; private set; }
        public static Application Application { get; private set; }
        public static string PackageName { get; set; }

        /// <summary>Top system inset, in pixels, given to a window that draws behind the status bar.</summary>
        public static int StatusBarHeight { get; set; } = 72;

        public static bool BiometricsEnrolled { get; set; } = true;

        /// <summary>The user lets the app post notifications (the app's notification setting).</summary>
        public static bool NotificationsEnabled { get; set; } = true;

        public static ISet<string> GrantedPermissions { get; } = new HashSet<string>();
        internal static ISet<string> DeniedPermissions { get; } = new HashSet<string>();
        /// <summary>Refused with "don't ask again": requests answer Denied without a prompt.</summary>
        internal static ISet<string> BlockedPermissions { get; } = new HashSet<string>();

        /// <summary>True after Home or MoveTaskToBack, until Launch or a delivered intent brings the app back.</summary>
        public static bool InBackground { get; private set; }

        /// <summary>The intent of another app now in front of this one (browser, PDF viewer, settings...), or null.</summary>
        public static Intent ExternalApp { get; private set; }

        /// <summary>Every intent the app handed to other apps, oldest first.</summary>
        public static List<Intent> ExternalIntents { get; } = new List<Intent>();

        public static Snackbar Snackbar { get; internal set; }
        public static SynchronizationContext MainThreadContext { get; } = new MainThreadSynchronizationContext();
        public static bool IsMainThread => Thread.CurrentThread == _mainThread;

        /// <summary>The back stack, bottom first; finishing activities stay in it until destroyed.</summary>
        public static IReadOnlyList<Activity> Activities => _stack.ToList();
        public static Activity TopActivity => _stack.LastOrDefault(a => !a.IsFinishing);

        /// <summary>Open dialogs, bottom first: Android dialogs, dialog fragments, Forms alerts, permission and biometric prompts.</summary>
        public static IReadOnlyList<DeviceDialog> Dialogs
        {
            get { lock (_dialogs) return _dialogs.ToList(); }
        }

        /// <summary>Forms pages now on screen (those that got Appearing), in z-order.</summary>
        public static IReadOnlyList<Xamarin.Forms.Page> ShownPages => _shownPages.ToList();

        internal static AssetManager Assets { get; private set; } = new AssetManager(null);
        internal static Resources Resources { get; } = new Resources();

        /// <summary>Installs the app: forgets any earlier run and makes the [Application] class (or a plain one). The calling thread becomes the main thread.</summary>
        public static void Start(Assembly app, string packageName = null, string assetsDirectory = null)
        {
            _mainThread = Thread.CurrentThread;
            _queue.Clear();
            _stack.Clear();
            lock (_dialogs)
                _dialogs.Clear();
            _shownPages = new List<Xamarin.Forms.Page>();
            ExternalIntents.Clear();
            GrantedPermissions.Clear();
            DeniedPermissions.Clear();
            BlockedPermissions.Clear();
            NotificationsEnabled = true;
            ExternalApp = null;
            InBackground = false;
            Snackbar = null;
            _processStarted = false;
            AppAssembly = app;
            PackageName = packageName ?? app.GetName().Name.ToLowerInvariant();
            Assets = new AssetManager(assetsDirectory);
            var type = app.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(Application)) && t.IsDefined(typeof(ApplicationAttribute)));
            Application = type == null ? new Application()
                : type.GetConstructor(Type.EmptyTypes) != null ? (Application)Activator.CreateInstance(type)
                : (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        }

        /// <summary>The user taps the app icon: brings the task to the front, or starts the MainLauncher activity.</summary>
        public static void Launch() => Post(() =>
        {
            EnsureProcess();
            InBackground = false;
            ExternalApp = null;
            if (TopActivity != null)
            {
                Reconcile();
                return;
            }

            var type = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity has [Activity(MainLauncher = true)].");
            var intent = new Intent(Intent.ActionMain) { ComponentType = type, Flags = ActivityFlags.NewTask };
            LaunchActivity(type, intent.AddCategory(Intent.CategoryLauncher), null, -1);
        });

        /// <summary>Another app or the system sends an intent to this app; false if no activity takes it.</summary>
        public static bool Deliver(Intent intent)
        {
            var type = Resolve(intent);
            if (type == null)
                return false;
            intent.AddFlags(ActivityFlags.NewTask);
            Post(() =>
            {
                EnsureProcess();
                InBackground = false;
                ExternalApp = null;
                LaunchActivity(type, intent, null, -1);
            });
            return true;
        }

        /// <summary>A link is opened outside the app (e.g. the browser's redirect): a VIEW intent to the activity whose [IntentFilter] matches.</summary>
        public static bool OpenUri(string uri) =>
            Deliver(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable));

        /// <summary>The back key: an open dialog first, then another app in front, then the top activity's OnBackPressed.</summary>
        public static void Back() => Post(() =>
        {
            var top = TopActivity;
            var dialog = Dialogs.LastOrDefault(d => d.Owner == null || (ExternalApp == null && d.Owner == top));
            if (dialog != null)
                dialog.Cancel();
            else if (ExternalApp != null)
                CloseExternalApp(Result.Canceled);
            else if (top != null && !InBackground)
                top.OnBackPressed();
        });

        /// <summary>The home key: the task goes to the background (its activities are paused and stopped).</summary>
        public static void Home() => Post(() =>
        {
            InBackground = true;
            Reconcile();
        });

        public static void Post(Action action)
        {
            _queue.Enqueue(action);
            _posted.Set();
        }

        public static void PostDelayed(Action action, TimeSpan delay) => Task.Delay(delay).ContinueWith(_ => Post(action));

        /// <summary>Runs queued main-thread work until the queue is empty; the calling thread is the main thread meanwhile.</summary>
        public static int RunPending()
        {
            _mainThread = Thread.CurrentThread;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(MainThreadContext);
            try
            {
                var count = 0;
                SyncPages();
                while (_queue.TryDequeue(out var action))
                {
                    action();
                    SyncPages();
                    count++;
                }

                return count;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Blocks until work is queued (true) or the timeout passes (false).</summary>
        public static bool WaitForWork(TimeSpan timeout)
        {
            if (!_queue.IsEmpty)
                return true;
            _posted.Reset();
            return !_queue.IsEmpty || _posted.Wait(timeout);
        }

        internal static void StartActivity(Intent intent, Context from, Activity resultTo, int requestCode)
        {
            if (!(from is Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            var type = Resolve(intent);
            if (type != null)
            {
                Post(() => LaunchActivity(type, intent, resultTo, requestCode));
                return;
            }

            lock (ExternalIntents)
                ExternalIntents.Add(intent);
            Post(() => OpenExternalApp(intent, resultTo, requestCode));
        }

        /// <summary>Another app's screen comes to the front; a translucent one (a system prompt) only pauses the app.</summary>
        internal static void OpenExternalApp(Intent intent, Activity resultTo, int requestCode, bool translucent = false)
        {
            ExternalApp = intent;
            _externalResultTo = (resultTo, requestCode);
            _externalTranslucent = translucent;
            Reconcile();
        }

        internal static void CloseExternalApp(Result result, Action<Activity> deliver = null)
        {
            var (activity, requestCode) = _externalResultTo;
            ExternalApp = null;
            _externalResultTo = (null, -1);
            if (activity != null && _stack.Contains(activity))
            {
                if (deliver != null)
                    activity.PendingResults.Add(() => deliver(activity));
                else if (requestCode >= 0)
                    activity.AddResult(requestCode, result, null);
            }

            Reconcile();
        }

        internal static bool MoveTaskToBack(Activity activity, bool nonRoot)
        {
            if (!nonRoot && _stack.FirstOrDefault(a => !a.IsFinishing) != activity)
                return false;
            Post(() =>
            {
                InBackground = true;
                Reconcile();
            });
            return true;
        }

        private static void EnsureProcess()
        {
            if (_processStarted)
                return;
            _processStarted = true;
            Application.OnCreate();
        }

        private static Type Resolve(Intent intent) =>
            intent.ComponentType ?? AppAssembly?.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(Activity))
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent)));

        private static void LaunchActivity(Type type, Intent intent, Activity resultTo, int requestCode)
        {
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            var flags = intent.Flags;
            var live = _stack.Where(a => !a.IsFinishing).ToList();
            if ((flags & (ActivityFlags.NewTask | ActivityFlags.ClearTask)) == (ActivityFlags.NewTask | ActivityFlags.ClearTask))
            {
                live.ForEach(a => a.IsFinishing = true);
                live.Clear();
            }

            Activity reuse = null;
            var existing = live.LastOrDefault(a => a.GetType() == type);
            if (existing != null && ((flags & ActivityFlags.ClearTop) != 0 || mode >= LaunchMode.SingleTask))
            {
                live.Skip(live.IndexOf(existing) + 1).ToList().ForEach(a => a.IsFinishing = true);
                if ((flags & ActivityFlags.SingleTop) != 0 || mode != LaunchMode.Multiple)
                    reuse = existing;
                else
                    existing.IsFinishing = true;
            }
            else if (existing != null && existing == live.Last() && ((flags & ActivityFlags.SingleTop) != 0 || mode == LaunchMode.SingleTop))
            {
                reuse = existing;
            }

            foreach (var activity in _stack.Where(a => a.State == Activity.Resumed).ToList())
                activity.PerformPause();
            if (reuse != null)
            {
                reuse.PerformNewIntent(intent);
            }
            else
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                activity.ResultTo = resultTo;
                activity.RequestCode = requestCode;
                _stack.Add(activity);
                activity.PerformCreate(null);
            }

            Reconcile();
        }

        /// <summary>Moves every activity to the state it should be in: the top one resumed (when in front), the others stopped, finishing ones destroyed.</summary>
        internal static void Reconcile()
        {
            var foreground = !InBackground && ExternalApp == null;
            var top = TopActivity;
            var visible = !InBackground && (ExternalApp == null || _externalTranslucent) ? top : null;
            foreach (var activity in _stack.Where(a => a.IsFinishing && a.RequestCode >= 0).ToList())
            {
                if (activity.ResultTo != null && _stack.Contains(activity.ResultTo))
                    activity.ResultTo.AddResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                activity.RequestCode = -1;
            }

            foreach (var activity in _stack.Where(a => a.State == Activity.Resumed && (a != top || !foreground)).ToList())
                activity.PerformPause();

            if (foreground && top != null)
            {
                if (top.State == Activity.Created)
                    top.PerformStart();
                if (top.State == Activity.Started && !top.IsFinishing)
                {
                    top.PerformResume();
                    if (!top.WindowAttached)
                    {
                        top.WindowAttached = true;
                        DispatchInsets(top.Window.DecorView, top.Window);
                    }
                }
            }

            foreach (var activity in _stack.Where(a => !a.IsFinishing && a.State >= Activity.Started && a != visible).ToList())
            {
                if (activity.Attribute?.NoHistory == true && activity != top)
                {
                    activity.IsFinishing = true;
                    continue;
                }

                activity.PerformSaveInstanceState();
                activity.PerformStop();
            }

            foreach (var activity in _stack.Where(a => a.IsFinishing).ToList())
            {
                if (activity.State == Activity.Resumed)
                    activity.PerformPause();
                if (activity.State == Activity.Started)
                    activity.PerformStop();
                if (activity.State == Activity.Created)
                    activity.PerformDestroy();
                _stack.Remove(activity);
                activity.WindowAttached = false;
                lock (_dialogs)
                    _dialogs.RemoveAll(d => d.Owner == activity);
            }

            SyncPages();
        }

        internal static void Recreate(Activity old)
        {
            var index = _stack.IndexOf(old);
            if (index < 0 || old.IsFinishing)
                return;
            if (old.State == Activity.Resumed)
                old.PerformPause();
            var saved = old.PerformSaveInstanceState();
            if (old.State == Activity.Started)
                old.PerformStop();
            old.PerformDestroy();
            lock (_dialogs)
                _dialogs.RemoveAll(d => d.Owner == old);
            var fresh = (Activity)Activator.CreateInstance(old.GetType());
            fresh.Intent = old.Intent;
            fresh.ResultTo = old.ResultTo;
            fresh.RequestCode = old.RequestCode;
            _stack[index] = fresh;
            fresh.PerformCreate(saved);
            Reconcile();
        }

        internal static void ContentChanged(Activity activity)
        {
            if (activity.WindowAttached)
                Post(() => DispatchInsets(activity.Window.DecorView, activity.Window));
        }

        internal static void DispatchInsets(View view, Window window)
        {
            var insets = new WindowInsetsCompat(window.DrawsBehindStatusBar ? StatusBarHeight : 0);
            Dispatch(view);

            void Dispatch(View v)
            {
                v.InsetsListener?.OnApplyWindowInsets(v, insets);
                if (v is ViewGroup group)
                    for (var i = 0; i < group.ChildCount; i++)
                        Dispatch(group.GetChildAt(i));
            }
        }

        internal static void ShowDialog(DeviceDialog dialog)
        {
            lock (_dialogs)
                _dialogs.Add(dialog);
        }

        internal static void CloseDialog(DeviceDialog dialog)
        {
            lock (_dialogs)
                _dialogs.Remove(dialog);
        }

        /// <summary>A page is shown while its renderer's view is visible in the resumed top activity or in one of its dialogs.</summary>
        private static void SyncPages()
        {
            var shown = new List<Xamarin.Forms.Page>();
            var top = TopActivity;
            if (top != null && top.State == Activity.Resumed)
            {
                Collect(top.Window.DecorView);
                foreach (var dialog in Dialogs.Where(d => d.Owner == top && d.Content != null))
                    Collect(dialog.Content);
            }

            var gone = _shownPages.Except(shown).ToList();
            var fresh = shown.Except(_shownPages).ToList();
            _shownPages = shown;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in fresh)
            {
                if (page.Width < 0)
                    page.Layout(new Xamarin.Forms.Rectangle(0, 0, 360, 640));
                page.SendAppearing();
            }

            void Collect(View view)
            {
                if (view.Visibility != ViewStates.Visible)
                    return;
                if (view is IVisualElementRenderer renderer && renderer.Element is Xamarin.Forms.Page page)
                    shown.Add(page);
                if (view is ViewGroup group)
                    for (var i = 0; i < group.ChildCount; i++)
                        Collect(group.GetChildAt(i));
            }
        }
    }

    /// <summary>Stand-in only: a dialog on screen, for the host to print and answer.</summary>
    public sealed class DeviceDialog
    {
        private readonly Action<string> _answer;
        private readonly Action _cancel;

        internal DeviceDialog(Activity owner, string title, string message, IReadOnlyList<string> buttons, bool cancelable,
            View content, Action<string> answer, Action cancel)
        {
            Owner = owner;
            Title = title;
            Message = message;
            Buttons = buttons;
            Cancelable = cancelable;
            Content = content;
            _answer = answer;
            _cancel = cancel;
        }

        /// <summary>The activity the dialog belongs to; null for the system's and Forms' dialogs.</summary>
        public Activity Owner { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public bool Cancelable { get; }

        /// <summary>The dialog's own views (a custom layout, a dialog fragment's page), or null.</summary>
        public View Content { get; }

        /// <summary>Presses a button; the app's handler runs on the main thread (RunPending).</summary>
        public void Answer(string button)
        {
            if (!Buttons.Contains(button))
                throw new ArgumentException("The dialog has no button '" + button + "'.", nameof(button));
            DeviceOs.CloseDialog(this);
            DeviceOs.Post(() => _answer(button));
        }

        /// <summary>Back or a tap outside: closes the dialog if it is cancelable.</summary>
        public bool Cancel()
        {
            if (!Cancelable)
                return false;
            DeviceOs.CloseDialog(this);
            DeviceOs.Post(_cancel);
            return true;
        }

        public override string ToString() => (Title ?? "") + (Message != null ? ": " + Message : "") + " [" + string.Join(" | ", Buttons) + "]";
    }

    internal sealed class MainThreadSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => DeviceOs.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (DeviceOs.IsMainThread)
            {
                d(state);
                return;
            }

            using var done = new ManualResetEventSlim();
            DeviceOs.Post(() =>
            {
                try
                {
                    d(state);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
