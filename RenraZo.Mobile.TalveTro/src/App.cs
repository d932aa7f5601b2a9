using Autofac;
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Styles;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro
{
    /// <summary>
    /// The Forms application: the container the platform built, the app-wide styles, and the
    /// lifecycle events that popups and dialogs follow.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Set by the platform's bootstrapper once the container is built.
        /// </summary>
        public static IContainer Container { get; set; }

        public static ViewModelLocator Locator => ServiceLocator.Current.GetInstance<ViewModelLocator>();

        /// <summary>
        /// Advice about this version of the app; the latest one unless told otherwise.
        /// </summary>
        public static VersionConfiguration Configuration { get; set; } = new VersionConfiguration();

        public App()
        {
            Resources.MergedDictionaries.Add(new SharedStyles());
        }

        protected override void OnStart() => Send(LifecycleEvent.Started);

        protected override void OnSleep() => Send(LifecycleEvent.Sleeping);

        protected override void OnResume() => Send(LifecycleEvent.Resumed);

        private static void Send(LifecycleEvent lifecycleEvent)
        {
            if (Container != null && Container.TryResolve<IApplicationLifecycleObserver>(out var observer))
                observer.SendLifecycleEvent(lifecycleEvent);
        }
    }

    public class VersionConfiguration
    {
        public bool IsLatest { get; set; } = true;

        public VersionDetails VersionDetails { get; set; }
    }

    /// <summary>
    /// The update alert's texts.
    /// </summary>
    public class VersionDetails
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
