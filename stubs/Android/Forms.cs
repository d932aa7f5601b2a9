// Stands in for Xamarin.Forms.Platform.Android: Forms.Init with a headless platform, FormsAppCompatActivity, renderers and CreateSupportFragment.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AActivity = Android.App.Activity;
using AContext = Android.Content.Context;
using ADeviceOs = Android.App.DeviceOs;
using ADeviceDialog = Android.App.DeviceDialog;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Installs Xamarin.Forms without renderers: main-thread work goes to DeviceOs' queue, alerts and action sheets to DeviceOs.Dialogs.</summary>
    public static class Forms
    {
        private static readonly object _dialogs = new object();

        public static bool IsInitialized { get; private set; }

        public static void Init(AContext activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            if (!IsInitialized)
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(_dialogs, Page.AlertSignalName, (page, args) =>
                    ShowDialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }, b => args.SetResult(b != null && b == args.Accept)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(_dialogs, Page.ActionSheetSignalName, (page, args) =>
                    ShowDialog(args.Title, null, new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel }).ToArray(),
                        b => args.SetResult(b ?? args.Cancel)));
            }

            IsInitialized = true;
        }

        private static void ShowDialog(string title, string message, string[] buttons, Action<string> answer) =>
            ADeviceOs.Post(() => ADeviceOs.ShowDialog(new ADeviceDialog(null, title, message, buttons.Where(b => b != null).ToList(), true, null, answer, () => answer(null))));
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>
        /// Every element gets the same headless renderer here, while the real platform looks up the
        /// renderer registered for the element's type.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context)
        {
            var renderer = new HeadlessRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public static class PageExtensions
    {
        public static global::AndroidX.Fragment.App.Fragment CreateSupportFragment(this ContentPage view, AContext context)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("call Forms.Init() before this");
            return new EmbeddedFragment(view);
        }
    }

    /// <summary>Hosts Application.MainPage as the activity's content, and sends the Application start, sleep and resume.</summary>
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application _application;
        private bool _started;

        /// <summary>
        /// Stored only; the real activity uses these layout ids for its toolbar and tab bar.
        /// </summary>
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            global::Xamarin.Forms.Application.Current = application;
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(global::Xamarin.Forms.Application.MainPage))
                    ShowMainPage();
            };
            ShowMainPage();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application == null)
                return;
            if (_started)
                _application.SendResume();
            else
                _application.SendStart();
            _started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        private void ShowMainPage()
        {
            if (_application.MainPage != null)
                SetContentView(Platform.CreateRendererWithContext(_application.MainPage, this).View);
        }
    }

    /// <summary>A renderer holds its element; the element is on screen while this view is shown (see DeviceOs.ShownPages).</summary>
    internal sealed class HeadlessRenderer : global::Android.Views.ViewGroup, IVisualElementRenderer
    {
        public HeadlessRenderer(AContext context) : base(context)
        {
        }

        public VisualElement Element { get; private set; }
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            Element = element;
            Platform.SetRenderer(element, this);
#pragma warning disable CS0618
            element.IsPlatformEnabled = true;
#pragma warning restore CS0618
        }
    }

    internal sealed class EmbeddedFragment : global::AndroidX.Fragment.App.Fragment
    {
        private readonly ContentPage _page;

        public EmbeddedFragment(ContentPage page) => _page = page;

        public override AView OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState) =>
            Platform.CreateRendererWithContext(_page, Context).View;
    }

    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        public string RuntimePlatform => Device.Android;
        public bool IsInvokeRequired => !ADeviceOs.IsMainThread;
        /// <summary>
        /// Always Light here; on Android it follows the device's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ADeviceOs.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ADeviceOs.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 14,
            _ => 14,
        };

        /// <summary>
        /// Always a zero size; the real service measures the element's native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("Image streams are not loaded on the device host.");
        /// <summary>
        /// Throws here, whereas the real service returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString()));
            ADeviceOs.Application.StartActivity(intent.AddFlags(global::Android.Content.ActivityFlags.NewTask));
        }

        public void QuitApplication()
        {
        }
    }

    internal sealed class HeadlessTicker : Ticker
    {
        private Timer _timer;

        /// <summary>
        /// Ticks every 16 ms from a thread-pool timer, posted to DeviceOs' queue, instead of
        /// following display frames.
        /// </summary>
        protected override void EnableTimer() => _timer = new Timer(_ => ADeviceOs.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed screen metrics; the real DeviceInfo reads them from the device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    internal sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, lacking the built-in Device.Styles entries the real provider
        /// supplies.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
