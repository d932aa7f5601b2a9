// Stands in for AndroidX: AppCompat (activity, action bar, toolbar), Core (insets, permissions, the notification setting), CoordinatorLayout, Fragment and Biometric.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ActivityState = Android.App.Activity;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        public FragmentActivity() => SupportFragmentManager = new FragmentManager(this);

        public FragmentManager SupportFragmentManager { get; }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            SupportFragmentManager.StateSaved = true;
        }

        internal override void DispatchFragments(int state) => SupportFragmentManager.Dispatch(state);
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity host) => Host = host;

        internal FragmentActivity Host { get; }
        internal int HostState { get; private set; }
        internal bool StateSaved { get; set; }

        public bool IsStateSaved => StateSaved;
        public bool IsDestroyed => Host.IsDestroyed;
        public IList<Fragment> Fragments => _added.ToList();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => _added.LastOrDefault(f => f.Tag == tag);

        public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.Id == id);

        public bool ExecutePendingTransactions()
        {
            var any = _pending.Count > 0;
            while (_pending.Count > 0)
            {
                var transaction = _pending[0];
                _pending.RemoveAt(0);
                transaction.Run();
            }

            return any;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            _pending.Add(transaction);
            if (_pending.Count == 1)
                DeviceOs.Post(() => ExecutePendingTransactions());
        }

        internal void Dispatch(int state)
        {
            HostState = state;
            if (state >= ActivityState.Started)
                StateSaved = false;
            foreach (var fragment in _added.ToList())
                fragment.Sync();
            if (state == ActivityState.Destroyed)
            {
                _added.ForEach(f => f.Detach());
                _added.Clear();
            }
        }

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            if (fragment.IsAdded)
                throw new Java.Lang.IllegalStateException("Fragment already added: " + fragment.GetType().Name);
            fragment.Attach(this, containerId, tag);
            _added.Add(fragment);
        }

        internal void Remove(Fragment fragment)
        {
            if (!_added.Remove(fragment))
                return;
            fragment.IsAdded = false;
            fragment.Sync();
            fragment.Detach();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<(Action op, Fragment fragment)> _ops = new List<(Action, Fragment)>();
        private bool _committed;

        internal FragmentTransaction(FragmentManager manager) => _manager = manager;

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(fragment, () => _manager.Add(fragment, containerViewId, tag));
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public FragmentTransaction Remove(Fragment fragment) => Op(fragment, () => _manager.Remove(fragment));
        public FragmentTransaction Show(Fragment fragment) => Op(fragment, () => fragment.SetHidden(false));
        public FragmentTransaction Hide(Fragment fragment) => Op(fragment, () => fragment.SetHidden(true));
        public FragmentTransaction Attach(Fragment fragment) => Op(fragment, () => fragment.IsDetached = false);
        public FragmentTransaction Detach(Fragment fragment) => Op(fragment, () => fragment.IsDetached = true);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op(fragment, () =>
        {
            foreach (var old in _manager.Fragments.Where(f => f.Id == containerViewId && f != fragment))
                _manager.Remove(old);
            if (!fragment.IsAdded)
                _manager.Add(fragment, containerViewId, tag);
        });

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public int Commit() => Enqueue(false);
        public int CommitAllowingStateLoss() => Enqueue(true);

        public void CommitNow()
        {
            Check(false);
            Run();
        }

        public void CommitNowAllowingStateLoss()
        {
            Check(true);
            Run();
        }

        internal void Run()
        {
            foreach (var (op, fragment) in _ops)
            {
                op();
                if (fragment.IsAdded)
                    fragment.Sync();
            }
        }

        private FragmentTransaction Op(Fragment fragment, Action op)
        {
            _ops.Add((op, fragment));
            return this;
        }

        private int Enqueue(bool allowStateLoss)
        {
            Check(allowStateLoss);
            _manager.Enqueue(this);
            // Commit always returns 0 in this stub, unlike AndroidX, where Commit returns the back
            // stack entry's id after AddToBackStack and a negative number otherwise.
            return 0;
        }

        private void Check(bool allowStateLoss)
        {
            if (_committed)
                throw new Java.Lang.IllegalStateException("commit already called");
            _committed = true;
            if (!allowStateLoss && _manager.StateSaved)
                throw new Java.Lang.IllegalStateException("Can not perform this action after onSaveInstanceState");
        }
    }

    /// <summary>Follows its activity's state while added; its view goes into the container view, or into its dialog for a DialogFragment.</summary>
    public class Fragment : Java.Lang.Object
    {
        private int _state;
        private bool _hasView;

        internal FragmentManager Manager;

        public FragmentActivity Activity => Manager?.Host;
        public Context Context => Manager?.Host;
        public FragmentManager FragmentManager => Manager;
        public FragmentManager ParentFragmentManager => Manager ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not associated with a fragment manager.");
        public Bundle Arguments { get; set; }
        public string Tag { get; private set; }
        public int Id { get; private set; }
        public View View { get; private set; }
        public bool IsAdded { get; internal set; }
        public bool IsHidden { get; private set; }
        public bool IsDetached { get; internal set; }
        public bool IsResumed => _state == ActivityState.Resumed;
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.IsAttachedToWindow && View.Visibility == ViewStates.Visible;

        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to an activity.");

        public Context RequireContext() => RequireActivity();

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        internal virtual void ViewCreated(ViewGroup container) => container?.AddView(View);

        internal virtual void ViewDestroyed() => (View?.Parent as ViewGroup)?.RemoveView(View);

        internal virtual void Started()
        {
        }

        internal virtual void Stopped()
        {
        }

        internal void Attach(FragmentManager manager, int containerId, string tag)
        {
            Manager = manager;
            Id = containerId;
            Tag = tag ?? Tag;
            IsAdded = true;
            IsHidden = false;
            IsDetached = false;
        }

        internal void Detach()
        {
            IsAdded = false;
            Manager = null;
        }

        internal void SetHidden(bool hidden)
        {
            if (IsHidden == hidden)
                return;
            IsHidden = hidden;
            if (View != null)
                View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            OnHiddenChanged(hidden);
        }

        internal void Sync()
        {
            var target = IsAdded && Manager != null ? Manager.HostState : ActivityState.Destroyed;
            var wantView = target >= ActivityState.Created && !IsDetached;
            if (IsDetached)
                target = Math.Min(target, ActivityState.Created);

            if (_state < ActivityState.Created && target >= ActivityState.Created)
            {
                _state = ActivityState.Created;
                OnAttach(Context);
                // OnCreate always gets null here, even for a fragment whose activity saved its
                // state. AndroidX passes the saved Bundle when the fragment is re-created.
                // OnCreateView and OnViewCreated below also always get null.
                OnCreate(null);
            }

            if (wantView && !_hasView)
            {
                _hasView = true;
                var container = Id == 0 ? null : Activity.FindViewById(Id) as ViewGroup
                    ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + Id.ToString("x") + " (" + LayoutRegistry.NameOf(Id) + ") for fragment " + GetType().Name);
                View = OnCreateView(LayoutInflater.From(Context), container, null);
                if (View != null)
                {
                    View.Visibility = IsHidden ? ViewStates.Gone : ViewStates.Visible;
                    OnViewCreated(View, null);
                }

                ViewCreated(container);
            }

            if (_state < ActivityState.Started && target >= ActivityState.Started)
            {
                _state = ActivityState.Started;
                OnStart();
                Started();
            }

            if (_state < ActivityState.Resumed && target >= ActivityState.Resumed)
            {
                _state = ActivityState.Resumed;
                OnResume();
            }

            if (_state > ActivityState.Started && target < ActivityState.Resumed)
            {
                _state = ActivityState.Started;
                OnPause();
            }

            if (_state > ActivityState.Created && target < ActivityState.Started)
            {
                _state = ActivityState.Created;
                Stopped();
                OnStop();
            }

            if (_hasView && !wantView)
            {
                OnDestroyView();
                ViewDestroyed();
                View = null;
                _hasView = false;
            }

            if (_state > ActivityState.Destroyed && target < ActivityState.Created)
            {
                _state = ActivityState.Destroyed;
                OnDestroy();
                OnDetach();
            }
        }
    }

    /// <summary>Shown in a dialog window while started; the device host sees it among DeviceOs.Dialogs.</summary>
    public class DialogFragment : Fragment
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;
        public const int StyleNoInput = 3;

        private bool _dismissed;

        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;
        public Dialog Dialog { get; private set; }
        public int Theme { get; private set; }

        /// <summary>
        /// The style argument is ignored in this stub, so StyleNoTitle, StyleNoFrame and
        /// StyleNoInput make no difference to the dialog. AndroidX applies the style to the dialog
        /// it creates.
        /// </summary>
        public void SetStyle(int style, int theme) => Theme = theme;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(RequireContext());

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void ShowNow(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).CommitNow();
        }

        public virtual void Dismiss() => Dismiss(false);

        public virtual void DismissAllowingStateLoss() => Dismiss(true);

        internal override void ViewCreated(ViewGroup container)
        {
            if (!ShowsDialog)
            {
                base.ViewCreated(container);
                return;
            }

            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            if (View != null)
                Dialog.SetContentView(View);
            Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
            Dialog.DismissEvent += (s, e) =>
            {
                OnDismiss(Dialog);
                Dismiss(true);
            };
        }

        internal override void ViewDestroyed()
        {
            if (Dialog == null)
            {
                base.ViewDestroyed();
                return;
            }

            Dialog.Hide();
            Dialog = null;
        }

        internal override void Started() => Dialog?.Show();

        internal override void Stopped() => Dialog?.Hide();

        private void Dismiss(bool allowStateLoss)
        {
            if (_dismissed || Manager == null)
                return;
            _dismissed = true;
            if (Dialog?.IsShowing == true)
                Dialog.Dismiss();
            var transaction = Manager.BeginTransaction().Remove(this);
            if (allowStateLoss)
                transaction.CommitAllowingStateLoss();
            else
                transaction.Commit();
        }
    }
}

namespace AndroidX.AppCompat.App
{
    using AndroidX.Fragment.App;
    using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar, Title);

        internal override void OnTitleChanged(string title)
        {
            if (SupportActionBar != null)
                SupportActionBar.Title = title;
        }
    }

    /// <summary>The action bar over the activity's Toolbar: what it shows is set on the toolbar view.</summary>
    public class ActionBar : Java.Lang.Object
    {
        public const int DisplayUseLogo = 1;
        public const int DisplayShowHome = 2;
        public const int DisplayHomeAsUp = 4;
        public const int DisplayShowTitle = 8;

        private readonly Toolbar _toolbar;
        private string _title;
        private int _options = DisplayShowTitle;

        internal ActionBar(Toolbar toolbar, string title)
        {
            _toolbar = toolbar;
            Title = title;
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                _toolbar.Title = (_options & DisplayShowTitle) != 0 ? value : null;
            }
        }

        public int DisplayOptions
        {
            get => _options;
            set
            {
                _options = value;
                Title = _title;
            }
        }

        public bool HomeButtonEnabled { get; private set; }
        public bool IsShowing => _toolbar.Visibility == ViewStates.Visible;

        public void SetDisplayShowTitleEnabled(bool showTitle) => SetOption(DisplayShowTitle, showTitle);

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => SetOption(DisplayHomeAsUp, showHomeAsUp);

        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;

        public void Hide() => _toolbar.Visibility = ViewStates.Gone;

        public void Show() => _toolbar.Visibility = ViewStates.Visible;

        private void SetOption(int option, bool on) => DisplayOptions = on ? _options | option : _options & ~option;
    }
}

namespace AndroidX.AppCompat.Widget
{
    [Register("androidx/appcompat/widget/Toolbar")]
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public string Title { get; set; }
        public string Subtitle { get; set; }
    }

    [Register("androidx/appcompat/widget/AppCompatTextView")]
    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    [Register("androidx/coordinatorlayout/widget/CoordinatorLayout")]
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.Core.View
{
    public interface IOnApplyWindowInsetsListener
    {
        WindowInsetsCompat OnApplyWindowInsets(global::Android.Views.View v, WindowInsetsCompat insets);
    }

    public class WindowInsetsCompat : Java.Lang.Object
    {
        internal WindowInsetsCompat(int top) => SystemWindowInsetTop = top;

        public int SystemWindowInsetTop { get; }
        /// <summary>
        /// The bottom, left and right insets are always 0 in this stub; only the top inset carries
        /// a value. AndroidX reports the real size of the system bars on each side.
        /// </summary>
        public int SystemWindowInsetBottom => 0;
        public int SystemWindowInsetLeft => 0;
        public int SystemWindowInsetRight => 0;
    }

    public class ViewCompat
    {
        public static void SetOnApplyWindowInsetsListener(global::Android.Views.View v, IOnApplyWindowInsetsListener listener) => v.InsetsListener = listener;

        public static void RequestApplyInsets(global::Android.Views.View view)
        {
            if (view.RootView is DecorView decor && decor.Window.Attached)
                DeviceOs.Post(() => DeviceOs.DispatchInsets(view, decor.Window));
        }
    }

    public class WindowCompat
    {
        public static void SetDecorFitsSystemWindows(Window window, bool decorFitsSystemWindows) => window.DecorFitsSystemWindows = decorFitsSystemWindows;
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            DeviceOs.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public bool AreNotificationsEnabled() => DeviceOs.NotificationsEnabled;
    }

    /// <summary>A permission request shows the system's prompt (another app in front); the answer reaches OnRequestPermissionsResult before OnResume.</summary>
    public class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            DeviceOs.DeniedPermissions.Contains(permission) && !DeviceOs.GrantedPermissions.Contains(permission) && !DeviceOs.BlockedPermissions.Contains(permission);

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => DeviceOs.Post(() =>
        {
            Permission[] Results() => permissions.Select(p => DeviceOs.GrantedPermissions.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
            var asked = permissions.Where(p => !DeviceOs.GrantedPermissions.Contains(p) && !DeviceOs.BlockedPermissions.Contains(p)).ToList();
            if (asked.Count == 0)
            {
                activity.OnRequestPermissionsResult(requestCode, permissions, Results());
                return;
            }

            DeviceOs.OpenExternalApp(new Intent("android.content.pm.action.REQUEST_PERMISSIONS"), activity, -1, true);
            var names = string.Join(", ", asked.Select(p => p.Substring(p.LastIndexOf('.') + 1)));
            DeviceOs.ShowDialog(new DeviceDialog(null, "Allow the app to use " + names + "?", null, new[] { "Allow", "Deny", "Deny, don't ask again" }, true, null,
                button => Answer(button == "Allow", button != "Deny"), () => Answer(false, false)));

            void Answer(bool allow, bool never)
            {
                foreach (var permission in asked)
                {
                    if (allow)
                        DeviceOs.GrantedPermissions.Add(permission);
                    else
                        DeviceOs.DeniedPermissions.Add(permission);
                    if (!allow && never)
                        DeviceOs.BlockedPermissions.Add(permission);
                }

                DeviceOs.CloseExternalApp(Result.Ok, a => a.OnRequestPermissionsResult(requestCode, permissions, Results()));
            }
        });
    }
}

namespace AndroidX.Biometric
{
    using AndroidX.Fragment.App;

    public class BiometricManager : Java.Lang.Object
    {
        public const int BiometricSuccess = 0;
        public const int BiometricErrorHwUnavailable = 1;
        public const int BiometricErrorNoneEnrolled = 11;
        public const int BiometricErrorNoHardware = 12;

        public static BiometricManager From(Context context) => new BiometricManager();

        /// <summary>
        /// Only BiometricSuccess or BiometricErrorNoneEnrolled come back in this stub, never the
        /// hardware error codes. AndroidX also reports missing or unavailable hardware.
        /// </summary>
        public int CanAuthenticate() => DeviceOs.BiometricsEnrolled ? BiometricSuccess : BiometricErrorNoneEnrolled;

        /// <summary>
        /// The authenticators argument is ignored in this stub. In AndroidX the answer depends on
        /// the requested kinds, such as strong biometrics or a device credential.
        /// </summary>
        public int CanAuthenticate(int authenticators) => CanAuthenticate();

        public static class Authenticators
        {
            public const int BiometricStrong = 15;
            public const int BiometricWeak = 255;
            public const int DeviceCredential = 32768;
        }
    }

    /// <summary>The prompt is a dialog the host answers: touch the sensor, a wrong finger, or the negative button.</summary>
    public class BiometricPrompt : Java.Lang.Object
    {
        public const int ErrorCanceled = 5;
        public const int ErrorUserCanceled = 10;
        public const int ErrorNoBiometrics = 11;
        public const int ErrorNegativeButton = 13;
        private const string Touch = "Touch the sensor";
        private const string WrongFinger = "Wrong finger";

        private readonly FragmentActivity _activity;
        private readonly AuthenticationCallback _callback;
        private DeviceDialog _dialog;

        public BiometricPrompt(FragmentActivity activity, AuthenticationCallback callback)
        {
            _activity = activity;
            _callback = callback;
        }

        public void Authenticate(PromptInfo info) => DeviceOs.Post(() => Show(info));

        public void CancelAuthentication()
        {
            if (_dialog == null || !DeviceOs.Dialogs.Contains(_dialog))
                return;
            DeviceOs.CloseDialog(_dialog);
            _callback.OnAuthenticationError(ErrorCanceled, new Java.Lang.String("Fingerprint operation canceled."));
        }

        private void Show(PromptInfo info)
        {
            if (!DeviceOs.BiometricsEnrolled)
            {
                _callback.OnAuthenticationError(ErrorNoBiometrics, new Java.Lang.String("No fingerprints enrolled."));
                return;
            }

            _dialog = new DeviceDialog(_activity, info.Title, info.Subtitle ?? info.Description, new[] { Touch, WrongFinger, info.NegativeButtonText },
                true, null, Answer, () => _callback.OnAuthenticationError(ErrorUserCanceled, new Java.Lang.String("Authentication canceled by user.")));
            DeviceOs.ShowDialog(_dialog);

            void Answer(string button)
            {
                if (button == Touch)
                {
                    _callback.OnAuthenticationSucceeded(new AuthenticationResult());
                }
                else if (button == WrongFinger)
                {
                    _callback.OnAuthenticationFailed();
                    Show(info);
                }
                else
                {
                    _callback.OnAuthenticationError(ErrorNegativeButton, new Java.Lang.String(button));
                }
            }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
            {
            }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
        }

        public class PromptInfo : Java.Lang.Object
        {
            public string Title { get; private set; }
            public string Subtitle { get; private set; }
            public string Description { get; private set; }
            public string NegativeButtonText { get; private set; } = "Cancel";

            public class Builder : Java.Lang.Object
            {
                private readonly PromptInfo _info = new PromptInfo();

                public Builder SetTitle(string title) { _info.Title = title; return this; }
                public Builder SetSubtitle(string subtitle) { _info.Subtitle = subtitle; return this; }
                public Builder SetDescription(string description) { _info.Description = description; return this; }
                public Builder SetNegativeButtonText(string text) { _info.NegativeButtonText = text; return this; }
                /// <summary>
                /// Both of these setters ignore their argument in this stub. In AndroidX they set
                /// which authenticators the prompt accepts and whether the user must confirm
                /// explicitly.
                /// </summary>
                public Builder SetAllowedAuthenticators(int authenticators) => this;
                public Builder SetConfirmationRequired(bool required) => this;

                /// <summary>
                /// Build checks nothing in this stub, and the negative button text defaults to
                /// "Cancel". AndroidX throws IllegalArgumentException when the title is empty, or
                /// when no negative button text is set and device credential is not allowed.
                /// </summary>
                public PromptInfo Build() => _info;
            }
        }
    }
}
