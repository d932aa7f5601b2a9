// The device host: starts the stand-in server and the app on the Android stand-in, runs commands, prints the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ReactiveUI;
using TalveTro.StandIn.Server;
using Xamarin.Essentials;

namespace TalveTro.Device
{
    public sealed class DeviceOptions
    {
        /// <summary>The stand-in server's data file; default the sample data next to the host.</summary>
        public string DataFile { get; set; }

        /// <summary>Where the phone keeps preferences and the secure store; default a fresh temp folder (deleted on dispose).</summary>
        public string HomeFolder { get; set; }

        /// <summary>The phone has a fingerprint sensor with a finger enrolled.</summary>
        public bool Biometrics { get; set; }

        /// <summary>A stand-in server already running (a second start against the same back end); the host leaves it running.</summary>
        public RunningServer Server { get; set; }
    }

    public sealed partial class DeviceHost : IAsyncDisposable
    {
        private const string AppAssembly = "TalveTro.Droid";
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan QuietAfterNewPage = TimeSpan.FromMilliseconds(900);
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(15);
        private static IDisposable _mainThreadHook;

        private readonly bool _ownsServer;
        private readonly string _tempHome;
        private readonly List<string> _notes = new List<string>();
        private int _intentMark;
        private string _browserPage;

        private DeviceHost(RunningServer server, bool ownsServer, string tempHome)
        {
            Server = server;
            _ownsServer = ownsServer;
            _tempHome = tempHome;
        }

        public RunningServer Server { get; }

        public static async Task<DeviceHost> StartAsync(DeviceOptions options = null)
        {
            options ??= new DeviceOptions();
            var app = LoadApp();
            var tempHome = options.HomeFolder == null ? Path.Combine(Path.GetTempPath(), "talvetro-device-" + Guid.NewGuid().ToString("N")) : null;
            var home = Path.GetFullPath(options.HomeFolder ?? tempHome);
            // The sign-in server keeps the tokens it issued in the phone's folder, so a later start with it is a returning user.
            var server = options.Server ?? await StandInServer.StartAsync(options.DataFile ?? Path.Combine(AppContext.BaseDirectory, "sample-data.json"),
                tokensFile: Path.Combine(home, "sign-in-server-tokens.json"));
            foreach (var setting in server.Settings)
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);

            // A fresh phone: its own folder, online, no dialogs or popups left from an earlier start in this process.
            Phone.HomeFolder = home;
            Directory.CreateDirectory(Phone.HomeFolder);
            Phone.Network = NetworkAccess.Internet;
            lock (Acr.UserDialogs.UserDialogs.Open)
                Acr.UserDialogs.UserDialogs.Open.Clear();
            Rg.Plugins.Popup.Services.PopupNavigation.SetInstance(new Rg.Plugins.Popup.Services.PopupNavigationImpl());
            // A new app process: the Android head's statics (MainActivity's tab pages and their view models) start empty.
            foreach (var field in app.GetTypes().Where(t => !t.ContainsGenericParameters)
                         .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                         .Where(f => !f.IsLiteral && !f.IsInitOnly))
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            Plugin.Permissions.DevicePermissions.Instance.Answers.Clear();
            Plugin.Permissions.DevicePermissions.Instance.Ask = Plugin.Permissions.PermissionsImplementation.Current.RequestAsync;
            HttpWatch.Start();

            DeviceOs.Start(app);
            DeviceOs.BiometricsEnrolled = options.Biometrics;
            var resources = app.GetType(AppAssembly + ".Resource");
            if (resources != null)
                LayoutRegistry.Register(resources, Path.Combine(AppContext.BaseDirectory, "Resources"));
            // The app's Splat resolver makes ReactiveUI register its platform again, which off a phone
            // sets the thread pool as the main thread: set the phone's main thread again after it.
            // On a phone the app is not in a test runner, where ReactiveUI keeps the main thread per thread.
            Splat.ModeDetector.OverrideModeDetector(Splat.ModeDetection.Mode.Run);
            // ReactiveUI starts first, so that its own callback comes before this one.
            SetMainThread();
            _mainThreadHook ??= Splat.Locator.RegisterResolverCallbackChanged(SetMainThread);
            Phone.Opening -= HandOver;
            Phone.Opening += HandOver;

            var host = new DeviceHost(server, options.Server == null, tempHome);
            DeviceOs.Launch();
            host.Settle();
            // The launcher hands over from the thread pool, which Settle doesn't see: on a busy machine, wait for it.
            var start = Stopwatch.StartNew();
            while (DeviceOs.TopActivity?.GetType().GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true && start.Elapsed < Limit)
                host.Settle();
            return host;
        }

        private static void SetMainThread() => RxApp.MainThreadScheduler = new SynchronizationContextScheduler(DeviceOs.MainThreadContext);

        /// <summary>Runs one command (see Help) and returns the screen after the app has settled; a command that finds nothing to act on throws InvalidOperationException.</summary>
        public string Run(string command)
        {
            Phone.UiThread = Thread.CurrentThread;
            _notes.Clear();
            _browserPage = null;
            lock (DeviceOs.ExternalIntents)
                _intentMark = DeviceOs.ExternalIntents.Count;
            Execute(command.Trim());
            Settle();
            return Screen();
        }

        public string Screen() => new ScreenReader().Read(_intentMark, _browserPage, _notes);

        public async ValueTask DisposeAsync()
        {
            // Nothing runs the phone's main thread any more: ReactiveUI's main thread is the caller's again.
            _mainThreadHook?.Dispose();
            _mainThreadHook = null;
            RxApp.MainThreadScheduler = CurrentThreadScheduler.Instance;
            Splat.ModeDetector.OverrideModeDetector(new Splat.DefaultModeDetector());
            Phone.Opening -= HandOver;
            if (_ownsServer)
                await Server.DisposeAsync();
            if (_tempHome != null && Directory.Exists(_tempHome))
                Directory.Delete(_tempHome, true);
        }

        private static Assembly LoadApp()
        {
            Assembly app;
            try
            {
                app = Assembly.Load(new AssemblyName(AppAssembly));
            }
            catch (FileNotFoundException)
            {
                throw new InvalidOperationException(AppAssembly + ".dll is not next to the device host: build TalveTro.Droid.");
            }

            if (!app.GetTypes().Any(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true))
                throw new InvalidOperationException(AppAssembly + " has no launcher activity: 002 needs SplashScreenActivity with [Activity(MainLauncher = true)].");
            return app;
        }

        /// <summary>What the app hands to the phone (browser, dialler) opens another app in front, as on a phone.</summary>
        private static void HandOver(string target)
        {
            var uri = target.StartsWith("browser:") ? target.Substring("browser:".Length) : target;
            var intent = target.StartsWith("tel:")
                ? new Intent("android.intent.action.DIAL", Android.Net.Uri.Parse(uri))
                : new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
            DeviceOs.Application.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
        }

        /// <summary>Runs the main thread until it has been idle (no queued work, no HTTP request open) for a short while.</summary>
        private void Settle()
        {
            Phone.UiThread = Thread.CurrentThread;
            var pages = DeviceOs.ShownPages;
            var clock = Stopwatch.StartNew();
            var lastWork = TimeSpan.Zero;
            while (clock.Elapsed < Limit)
            {
                var busy = RunPending() > 0 || HttpWatch.InFlight > 0;
                if (busy)
                {
                    lastWork = clock.Elapsed;
                    DeviceOs.WaitForWork(TimeSpan.FromMilliseconds(10));
                    continue;
                }

                var quiet = DeviceOs.ShownPages.SequenceEqual(pages) ? Quiet : QuietAfterNewPage;
                var left = quiet - (clock.Elapsed - lastWork);
                if (left <= TimeSpan.Zero)
                    return;
                DeviceOs.WaitForWork(left);
            }

            _notes.Add("! still busy after " + Limit.TotalSeconds + " s");
        }

        private int RunPending()
        {
            try
            {
                return DeviceOs.RunPending();
            }
            catch (Exception e)
            {
                var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                _notes.Add("! error: " + e.GetType().Name + ": " + e.Message + (at != null ? " (" + at + ")" : ""));
                return 1;
            }
        }

        /// <summary>Counts the HTTP requests in flight in this process (HttpClient's diagnostic events).</summary>
        private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            private static int _inFlight;
            private static IDisposable _subscription;

            public static int InFlight => Volatile.Read(ref _inFlight);

            public static void Start() => _subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, (name, request, _) => true);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref _inFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref _inFlight);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
