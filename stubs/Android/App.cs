// Stands in for Android.App: Activity and its lifecycle, Application, the manifest attributes, Dialog and AlertDialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPath { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }
        public string Label { get; set; }

        internal bool Matches(Intent intent)
        {
            var data = intent.Data;
            return Actions.Contains(intent.Action) && data != null
                && (DataScheme == null || string.Equals(DataScheme, data.Scheme, StringComparison.OrdinalIgnoreCase))
                && (DataHost == null || string.Equals(DataHost, data.Host, StringComparison.OrdinalIgnoreCase))
                && (DataPath == null || DataPath == data.Path)
                && (DataPathPrefix == null || (data.Path ?? "").StartsWith(DataPathPrefix, StringComparison.Ordinal));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool AllowBackup { get; set; }
    }

    public class Application : Context
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Context Context => DeviceOs.Application;

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Remove(callback);

        internal void Notify(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in _callbacks.ToList())
                call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    /// <summary>
    /// An activity is created by <see cref="DeviceOs"/>, which drives its lifecycle on the main thread:
    /// StartActivity and Finish only ask for a change; it happens when the main-thread queue runs.
    /// </summary>
    public class Activity : Context
    {
        internal const int Destroyed = 0, Created = 1, Started = 2, Resumed = 3;

        private string _title;
        private LayoutInflater _inflater;
        private bool _stopped;

        internal int State;
        internal bool WasCreated;
        internal bool WindowAttached;
        internal Activity ResultTo;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        // Results (activity results, permission answers) wait here for the next resume, as on a device.
        internal readonly List<Action> PendingResults = new List<Action>();

        public Activity()
        {
            Attribute = GetType().GetCustomAttribute<ActivityAttribute>();
            _title = Attribute?.Label;
            Window = new Window(this);
        }

        internal ActivityAttribute Attribute { get; }

        public Intent Intent { get; set; }
        public Window Window { get; }
        public Application Application => DeviceOs.Application;
        public LayoutInflater LayoutInflater => _inflater ??= LayoutInflater.From(this);
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => WasCreated && State == Destroyed;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnTitleChanged(value);
            }
        }

        internal virtual void OnTitleChanged(string title)
        {
        }

        /// <summary>
        /// This stub never checks that an override calls the base OnCreate, and the same holds for
        /// the other lifecycle methods. Android throws SuperNotCalledException when an override of
        /// OnCreate, OnStart, OnResume, OnPause, OnStop or OnDestroy skips the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public override void StartActivity(Intent intent) => DeviceOs.StartActivity(intent, this, null, -1);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => DeviceOs.StartActivity(intent, this, this, requestCode);

        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            DeviceOs.Post(DeviceOs.Reconcile);
        }

        public bool MoveTaskToBack(bool nonRoot) => DeviceOs.MoveTaskToBack(this, nonRoot);

        /// <summary>Saves the state, destroys this instance and creates a new one from the saved state (as after a configuration change).</summary>
        public void Recreate() => DeviceOs.Post(() => DeviceOs.Recreate(this));

        public void RunOnUiThread(Action action)
        {
            if (DeviceOs.IsMainThread)
                action();
            else
                DeviceOs.Post(action);
        }

        public void SetContentView(int layoutResID)
        {
            Window.ContentParent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.ContentParent, true);
            DeviceOs.ContentChanged(this);
        }

        public void SetContentView(View view)
        {
            Window.ContentParent.RemoveAllViews();
            Window.ContentParent.AddView(view);
            DeviceOs.ContentChanged(this);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual void DispatchFragments(int state)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            WasCreated = true;
            State = Created;
            OnCreate(savedInstanceState);
            Application.Notify(c => c.OnActivityCreated(this, savedInstanceState));
            DispatchFragments(Created);
        }

        internal void PerformStart()
        {
            if (_stopped)
                OnRestart();
            OnStart();
            State = Started;
            DispatchFragments(Started);
            Application.Notify(c => c.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            while (PendingResults.Count > 0)
            {
                var deliver = PendingResults[0];
                PendingResults.RemoveAt(0);
                deliver();
            }

            OnResume();
            State = Resumed;
            DispatchFragments(Resumed);
            Application.Notify(c => c.OnActivityResumed(this));
            OnPostResume();
        }

        internal void PerformPause()
        {
            DispatchFragments(Started);
            OnPause();
            State = Started;
            Application.Notify(c => c.OnActivityPaused(this));
        }

        internal Bundle PerformSaveInstanceState()
        {
            var outState = new Bundle();
            OnSaveInstanceState(outState);
            Application.Notify(c => c.OnActivitySaveInstanceState(this, outState));
            return outState;
        }

        internal void PerformStop()
        {
            DispatchFragments(Created);
            OnStop();
            State = Created;
            _stopped = true;
            Application.Notify(c => c.OnActivityStopped(this));
        }

        internal void PerformDestroy()
        {
            DispatchFragments(Destroyed);
            OnDestroy();
            State = Destroyed;
            Application.Notify(c => c.OnActivityDestroyed(this));
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void AddResult(int requestCode, Result resultCode, Intent data) =>
            PendingResults.Add(() => OnActivityResult(requestCode, resultCode, data));
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private string _title;
        private bool _cancelable = true;
        private DeviceDialog _shown;

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing => _shown != null;

        public event EventHandler CancelEvent;
        public event EventHandler DismissEvent;

        public void SetTitle(string title) => _title = title;

        public void SetCancelable(bool flag) => _cancelable = flag;

        /// <summary>
        /// The flag is ignored in this stub, so a touch outside the dialog never cancels it. In
        /// Android this flag decides whether such a touch cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void SetContentView(View view)
        {
            Window.ContentParent.RemoveAllViews();
            Window.ContentParent.AddView(view);
        }

        public void SetContentView(int layoutResID)
        {
            Window.ContentParent.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, Window.ContentParent, true);
        }

        public virtual void Show()
        {
            if (_shown != null)
                return;
            _shown = new DeviceDialog(Context as Activity, _title, Message, Buttons, _cancelable, Window.ContentParent, OnButton, Cancel);
            DeviceOs.ShowDialog(_shown);
        }

        public void Dismiss()
        {
            if (_shown == null)
                return;
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            if (_shown == null)
                return;
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        internal void Hide()
        {
            DeviceOs.CloseDialog(_shown);
            _shown = null;
        }

        internal virtual string Message => null;

        internal virtual IReadOnlyList<string> Buttons => new string[0];

        internal virtual void OnButton(string button)
        {
        }
    }

    public class AlertDialog : Dialog
    {
        private string _message;
        private readonly List<(string text, int which, EventHandler<DialogClickEventArgs> handler)> _buttons =
            new List<(string, int, EventHandler<DialogClickEventArgs>)>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => _message = message;

        internal override string Message => _message;

        internal override IReadOnlyList<string> Buttons => _buttons.Select(b => b.text).ToList();

        internal override void OnButton(string button)
        {
            var (_, which, handler) = _buttons.First(b => b.text == button);
            handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context) => _dialog = new AlertDialog(context);

            public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { _dialog.SetMessage(message); return this; }
            public Builder SetCancelable(bool cancelable) { _dialog.SetCancelable(cancelable); return this; }
            public Builder SetView(View view) { _dialog.SetContentView(view); return this; }
            public Builder SetView(int layoutResId) { _dialog.SetContentView(layoutResId); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -1, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -2, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -3, handler);

            /// <summary>
            /// Create returns the one dialog the builder made in its constructor, so every call
            /// gives the same instance, and the builder's setters keep changing that dialog.
            /// Android builds a new AlertDialog on each call to Create.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }

            private Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog._buttons.RemoveAll(b => b.which == which);
                _dialog._buttons.Add((text, which, handler));
                return this;
            }
        }
    }
}
